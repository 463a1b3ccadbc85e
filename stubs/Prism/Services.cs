// Stands in for Prism.Forms 7.2 services (IPageDialogService, IDependencyService), Prism.AppModel and Prism.Behaviors.
using System;
using System.Globalization;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Services
{
    public interface IPageDialogService
    {
        Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton);
        Task DisplayAlertAsync(string title, string message, string cancelButton);
    }

    public class PageDialogService : IPageDialogService
    {
        public Task<bool> DisplayAlertAsync(string title, string message, string acceptButton, string cancelButton) =>
            Application.Current.MainPage.DisplayAlert(title, message, acceptButton, cancelButton);

        public Task DisplayAlertAsync(string title, string message, string cancelButton) =>
            Application.Current.MainPage.DisplayAlert(title, message, cancelButton);
    }

    public interface IDependencyService
    {
        T Get<T>() where T : class;
    }

    public class DependencyService : IDependencyService
    {
        public T Get<T>() where T : class => Xamarin.Forms.DependencyService.Get<T>();
    }
}

namespace Prism.AppModel
{
    public interface IApplicationLifecycleAware
    {
        void OnResume();
        void OnSleep();
    }
}

namespace Prism.Behaviors
{
    // Runs Command when the named event of the element it is attached to fires, with the event args through EventArgsConverter. Its BindingContext comes from the element (Xamarin.Forms passes it on).
    public class EventToCommandBehavior : Behavior
    {
        public static readonly BindableProperty EventNameProperty = BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty EventArgsConverterProperty = BindableProperty.Create(nameof(EventArgsConverter), typeof(IValueConverter), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public IValueConverter EventArgsConverter { get => (IValueConverter)GetValue(EventArgsConverterProperty); set => SetValue(EventArgsConverterProperty, value); }

        /// <summary>
        /// There is no OnDetachingFrom here, so the handler stays on the element after the behavior
        /// is removed, unlike Prism's behavior, which unhooks it.
        /// </summary>
        protected override void OnAttachedTo(BindableObject bindable)
        {
            base.OnAttachedTo(bindable);
            // An unknown EventName makes GetRuntimeEvent give null and the next call fail with a
            // NullReferenceException, unlike Prism, which throws an ArgumentException naming the
            // event.
            var eventInfo = bindable.GetType().GetRuntimeEvent(EventName);
            eventInfo.AddEventHandler(bindable, GetType().GetMethod(nameof(OnEventRaised), BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate(eventInfo.EventHandlerType, this));
        }

        private void OnEventRaised(object sender, EventArgs eventArgs)
        {
            var parameter = EventArgsConverter?.Convert(eventArgs, typeof(object), null, CultureInfo.CurrentUICulture);
            if (Command?.CanExecute(parameter) == true)
            {
                Command.Execute(parameter);
            }
        }
    }
}
