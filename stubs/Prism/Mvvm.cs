// Stands in for Prism.Core / Prism.Forms 7.2 MVVM: BindableBase and ViewModelLocator (Views.X -> ViewModels.XViewModel).
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// This returns nothing, unlike Prism's SetProperty, which returns true when the value
        /// changed and false when it was equal.
        /// </summary>
        protected void SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (!EqualityComparer<T>.Default.Equals(storage, value))
            {
                storage = value;
                RaisePropertyChanged(propertyName);
            }
        }

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    public static class ViewModelLocator
    {
        public static readonly BindableProperty AutowireViewModelProperty = BindableProperty.CreateAttached("AutowireViewModel",
            typeof(bool?), typeof(ViewModelLocator), null, propertyChanged: OnAutowireViewModelChanged);

        // Synchronous: the view model, resolved from the container, is the BindingContext as soon as the property is set.
        private static void OnAutowireViewModelChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var viewType = bindable.GetType();
            var viewModelType = viewType.Assembly.GetType(viewType.FullName.Replace(".Views.", ".ViewModels.") + "ViewModel");
            if (newValue is true && viewModelType != null)
            {
                bindable.BindingContext = PrismApplicationBase.Current.Container.Resolve(viewModelType);
            }
        }
    }
}
