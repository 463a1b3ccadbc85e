// Stands in for Prism.Forms 7.2 navigation (Prism.Navigation, Prism.Common): URI navigation building the pages it names.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Prism.Common;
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
            return (T)Convert.ChangeType(value, Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T), CultureInfo.InvariantCulture);
        }

        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() => entries.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => entries.GetEnumerator();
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
        Task NavigateAsync(string name, INavigationParameters parameters = null);
    }

    // One per application. The app navigates by absolute URIs only ("/Master/NavigationPage/X"): each replaces the main
    // page; MasterDetailPage takes the rest as Detail, NavigationPage as root.
    public class PageNavigationService : INavigationService
    {
        internal static readonly Dictionary<string, Type> Pages = new Dictionary<string, Type>();

        /// <summary>
        /// This returns a plain Task and only writes failures to standard error, unlike Prism 7.2,
        /// which returns an INavigationResult that carries the exception.
        /// </summary>
        public Task NavigateAsync(string name, INavigationParameters parameters = null)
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
                app.MainPage = top;
                PageUtilities.InvokeViewAndViewModelAction<INavigatedAware>(from, p => p.OnNavigatedFrom(parameters));
                foreach (var page in created)
                {
                    PageUtilities.InvokeViewAndViewModelAction<INavigatedAware>(page, p => p.OnNavigatedTo(parameters));
                }
                if (oldRoot != null)
                {
                    PageUtilities.DestroyPage(oldRoot);
                }
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("Navigation to " + name + " failed: " + e);
            }
            return Task.CompletedTask;
        }

        // Builds the page of the first segment holding the pages of the rest; `created` gets them deepest first.
        private static Page Build(Queue<string> segments, List<Page> created)
        {
            var type = Pages[segments.Dequeue()];
            Page page;
            if (segments.Count > 0 && type == typeof(NavigationPage))
            {
                page = new NavigationPage(Build(segments, created));
            }
            else
            {
                page = (Page)Activator.CreateInstance(type);
                if (segments.Count > 0)
                {
                    var master = (MasterDetailPage)page;
                    master.Detail = Build(segments, created);
                    master.IsPresented = false;
                }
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
            // Behaviors and BindingContext stay as they are after Destroy in this stub, unlike
            // Prism, which clears the page's behaviors and sets its BindingContext to null.
            if (page != null)
            {
                InvokeViewAndViewModelAction<Prism.Navigation.IDestructible>(page, d => d.Destroy());
            }
        }
    }
}
