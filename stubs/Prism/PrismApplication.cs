// Stands in for Prism.Forms 7.2 + Prism.Unity.Forms: PrismApplicationBase / PrismApplication on the real Unity container.
using System;
using Prism.AppModel;
using Prism.Common;
using Prism.Events;
using Prism.Ioc;
using Prism.Navigation;
using Prism.Services;
using Unity;
using Unity.Lifetime;
using Xamarin.Forms;

namespace Prism
{
    public interface IPlatformInitializer
    {
        void RegisterTypes(IContainerRegistry containerRegistry);
    }

    public abstract class PrismApplicationBase : Application
    {
        public new static PrismApplicationBase Current => Application.Current as PrismApplicationBase;

        public IContainerProvider Container { get; }

        public INavigationService NavigationService { get; }

        protected PrismApplicationBase(IPlatformInitializer initializer)
        {
            var container = CreateContainerExtension();
            Container = container;
            container.RegisterSingleton<INavigationService, PageNavigationService>();
            container.RegisterSingleton<IEventAggregator, EventAggregator>();
            container.RegisterSingleton<IPageDialogService, PageDialogService>();
            container.RegisterSingleton<IDependencyService, Prism.Services.DependencyService>();
            initializer.RegisterTypes(container);
            RegisterTypes(container);
            NavigationService = container.Resolve<INavigationService>();
            OnInitialized();
        }

        protected abstract IContainerExtension CreateContainerExtension();

        protected abstract void RegisterTypes(IContainerRegistry containerRegistry);

        protected abstract void OnInitialized();

        protected override void OnSleep()
        {
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), a => a.OnSleep());
        }

        protected override void OnResume()
        {
            PageUtilities.InvokeViewAndViewModelAction<IApplicationLifecycleAware>(PageUtilities.GetCurrentPage(MainPage), a => a.OnResume());
        }
    }
}

namespace Prism.Ioc
{
    public interface IContainerProvider
    {
        object Resolve(Type type);
        T Resolve<T>();
    }

    public interface IContainerRegistry
    {
        void Register<TFrom, TTo>() where TTo : TFrom;
        void RegisterSingleton<TFrom, TTo>() where TTo : TFrom;
        void RegisterForNavigation<TView>() where TView : Page;
    }

    public interface IContainerExtension : IContainerProvider, IContainerRegistry
    {
    }
}

namespace Prism.Unity
{
    public abstract class PrismApplication : PrismApplicationBase
    {
        protected PrismApplication(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override IContainerExtension CreateContainerExtension() => new UnityContainerExtension();
    }

    // IContainerExtension over the real Unity container; pages for navigation are kept by name.
    public class UnityContainerExtension : IContainerExtension
    {
        private readonly IUnityContainer container = new UnityContainer();

        public object Resolve(Type type) => container.Resolve(type);
        public T Resolve<T>() => (T)container.Resolve(typeof(T));
        public void Register<TFrom, TTo>() where TTo : TFrom => container.RegisterType(typeof(TFrom), typeof(TTo));
        public void RegisterSingleton<TFrom, TTo>() where TTo : TFrom => container.RegisterType(typeof(TFrom), typeof(TTo), new ContainerControlledLifetimeManager());
        public void RegisterForNavigation<TView>() where TView : Page => PageNavigationService.Pages[typeof(TView).Name] = typeof(TView);
    }
}

// Namespaces the app imports without using anything from them.
namespace Prism.Unity.Forms
{
    public static class NamespaceHolder
    {
    }
}

namespace Prism.Modularity
{
    public interface IModule
    {
    }
}
