// Stands in for Prism.Forms 7.2 navigation (Prism.Navigation, Prism.Common): URI navigation building the pages from the container.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
using Prism.Ioc;
using Prism.Mvvm;
using Xamarin.Forms;

namespace Prism.Navigation
{
    public interface INavigationParameters : IEnumerable<KeyValuePair<string, object>>
    {
        void Add(string key, object value);
        bool ContainsKey(string key);
        object this[string key] { get; }
        T GetValue<T>(string key);
    }

    public class NavigationParameters : INavigationParameters
    {
        private readonly List<KeyValuePair<string, object>> entries = new List<KeyValuePair<string, object>>();

        public void Add(string key, object value) => entries.Add(new KeyValuePair<string, object>(key, value));
        public bool ContainsKey(string key) => entries.Any(e => e.Key == key);
        public object this[string key] => entries.FirstOrDefault(e => e.Key == key).Value;

        // Converts between the numeric types (the app sends long? and reads int?, and the other way).
        public T GetValue<T>(string key)
        {
            var value = this[key];
            if (value == null || value is T)
            {
                return value == null ? default : (T)value;
            }
            var target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (target.IsEnum)
            {
                return (T)(value is string s ? Enum.Parse(target, s) : Enum.ToObject(target, value));
            }
            return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => entries.GetEnumerator();
    }

    public interface INavigationResult
    {
        bool Success { get; }
        Exception Exception { get; }
    }

    public class NavigationResult : INavigationResult
    {
        public bool Success { get; set; }
        public Exception Exception { get; set; }
    }

    public interface INavigatedAware
    {
        void OnNavigatedFrom(INavigationParameters parameters);
        void OnNavigatedTo(INavigationParameters parameters);
    }

    public interface INavigationAware : INavigatedAware
    {
    }

    public interface IInitialize
    {
        void Initialize(INavigationParameters parameters);
    }

    public interface IDestructible
    {
        void Destroy();
    }

    public interface INavigationService
    {
        Task<INavigationResult> NavigateAsync(string name);
        Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters);
    }

    // One per application. "/A/B/C" replaces the main page; a relative URI pushes onto the current NavigationPage
    // (or replaces the main page when there is none). MasterDetailPage takes the rest as Detail, NavigationPage as root.
    public class PageNavigationService : INavigationService
    {
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        private readonly IContainerProvider container;

        public PageNavigationService(IContainerProvider container) => this.container = container;

        public Task<INavigationResult> NavigateAsync(string name) => NavigateAsync(name, null);

        public async Task<INavigationResult> NavigateAsync(string name, INavigationParameters parameters)
        {
            parameters = parameters ?? new NavigationParameters();
            try
            {
                var app = Application.Current;
                var oldRoot = app.MainPage;
                var from = PageUtilities.GetCurrentPage(oldRoot);
                var created = new List<Page>();
                var top = Build(new Queue<string>(name.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)), created);
                foreach (var page in created)
                {
                    PageUtilities.InvokeViewAndViewModelAction<IInitialize>(page, p => p.Initialize(parameters));
                }
                var navigation = name.StartsWith("/") ? null : from?.Parent as NavigationPage;
                if (navigation != null)
                {
                    await navigation.PushAsync(top);
                }
                else
                {
                    app.MainPage = top;
                }
                PageUtilities.InvokeViewAndViewModelAction<INavigatedAware>(from, p => p.OnNavigatedFrom(parameters));
                foreach (var page in created)
                {
                    PageUtilities.InvokeViewAndViewModelAction<INavigatedAware>(page, p => p.OnNavigatedTo(parameters));
                }
                if (navigation == null && oldRoot != null)
                {
                    PageUtilities.DestroyPage(oldRoot);
                }
                return new NavigationResult { Success = true };
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Navigation to " + name + " failed: " + e);
                return new NavigationResult { Exception = e };
            }
        }

        // Builds the page of the first segment holding the pages of the rest; `created` gets them deepest first.
        private Page Build(Queue<string> segments, List<Page> created)
        {
            var segment = segments.Dequeue();
            if (!Pages.TryGetValue(segment, out var type))
            {
                throw new InvalidOperationException("No page registered for navigation with the name " + segment);
            }
            Page page;
            if (typeof(NavigationPage).IsAssignableFrom(type) && segments.Count > 0 && type.GetConstructor(new[] { typeof(Page) }) != null)
            {
                page = (Page)Activator.CreateInstance(type, Build(segments, created));
            }
            else
            {
                page = (Page)(type.GetConstructor(Type.EmptyTypes) != null ? Activator.CreateInstance(type) : container.Resolve(type));
                if (segments.Count > 0)
                {
                    var child = Build(segments, created);
                    if (page is MasterDetailPage master)
                    {
                        master.Detail = child;
                        master.IsPresented = false;
                    }
                    else if (page is NavigationPage navigation)
                    {
                        navigation.PushAsync(child);
                    }
                    else
                    {
                        throw new InvalidOperationException(segment + " cannot hold another page");
                    }
                }
            }
            if (ViewModelLocator.GetAutowireViewModel(page) == null)
            {
                ViewModelLocator.SetAutowireViewModel(page, true);
            }
            created.Add(page);
            return page;
        }
    }
}

namespace Prism.Common
{
    public static class PageUtilities
    {
        // The page the user sees: the Detail of a MasterDetailPage, the top of a NavigationPage.
        public static Page GetCurrentPage(Page page)
        {
            switch (page)
            {
                case MasterDetailPage master:
                    return GetCurrentPage(master.Detail);
                case NavigationPage navigation:
                    return navigation.CurrentPage == null ? navigation : GetCurrentPage(navigation.CurrentPage);
                default:
                    return page;
            }
        }

        public static void InvokeViewAndViewModelAction<T>(object view, Action<T> action) where T : class
        {
            if (view is T viewAsT)
            {
                action(viewAsT);
            }
            // A context inherited from the parent page belongs to that page.
            if (view is Element element && element.BindingContext is T contextAsT && !ReferenceEquals(contextAsT, view)
                && !ReferenceEquals(contextAsT, element.Parent?.BindingContext))
            {
                action(contextAsT);
            }
        }

        // Destroys a page and the pages it holds (IDestructible on page and view model).
        public static void DestroyPage(Page page)
        {
            switch (page)
            {
                case MasterDetailPage master:
                    DestroyPage(master.Master);
                    DestroyPage(master.Detail);
                    break;
                case NavigationPage navigation:
                    foreach (var child in navigation.Pages.Reverse().ToList())
                    {
                        DestroyPage(child);
                    }
                    break;
            }
            if (page != null)
            {
                InvokeViewAndViewModelAction<Prism.Navigation.IDestructible>(page, d => d.Destroy());
            }
        }
    }
}
