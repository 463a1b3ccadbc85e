// Stands in for Prism.Core / Prism.Forms 7.2 MVVM: BindableBase and ViewModelLocator (Views.X -> ViewModels.XViewModel).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }
            storage = value;
            RaisePropertyChanged(propertyName);
            return true;
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => OnPropertyChanged(new PropertyChangedEventArgs(propertyName));

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs args) => PropertyChanged?.Invoke(this, args);
    }

    public static class ViewModelLocator
    {
        private static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();

        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel",
            typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        public static bool? GetAutowireViewModel(BindableObject bindable)
        {
            var value = bindable.GetValue(AutowireViewModelProperty);
            return value == null ? (bool?)null : Convert.ToBoolean(value, CultureInfo.InvariantCulture);
        }

        public static void SetAutowireViewModel(BindableObject bindable, bool? value) => bindable.SetValue(AutowireViewModelProperty, value);

        internal static void Register(Type view, Type viewModel) => registered[view] = viewModel;

        // Synchronous: the view model is the BindingContext as soon as the property is set.
        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (newValue == null || !Convert.ToBoolean(newValue, CultureInfo.InvariantCulture))
            {
                return;
            }
            var viewType = bindable.GetType();
            if (!registered.TryGetValue(viewType, out var viewModelType))
            {
                var name = viewType.FullName.Replace(".Views.", ".ViewModels.");
                name += name.EndsWith("View") ? "Model" : "ViewModel";
                viewModelType = viewType.Assembly.GetType(name);
            }
            if (viewModelType != null)
            {
                var container = PrismApplicationBase.Current?.Container;
                bindable.BindingContext = container != null ? container.Resolve(viewModelType) : Activator.CreateInstance(viewModelType);
            }
        }
    }
}
