// Stands in for Xamarin.Forms.Core: pages, Application (Properties kept in the device's storage), DependencyService, Device.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Forms
{
    public class Page : VisualElement
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));

        private readonly OwnedList<ToolbarItem> toolbarItems;

        public Page() { toolbarItems = new OwnedList<ToolbarItem>(t => t.Parent = this); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string BackgroundImage { get; set; }
        public IList<ToolbarItem> ToolbarItems => toolbarItems;

        internal override IEnumerable<BindableObject> InheritingChildren() => base.InheritingChildren().Concat(toolbarItems);

        // Nothing here reacts to a page appearing or disappearing (the popups send them).
        public void SendAppearing() { }
        public void SendDisappearing() { }

        protected virtual bool OnBackButtonPressed() => false;
        internal bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Stubs.DeviceHost.ShowDialog(title, message, accept, cancel);

        public Task DisplayAlert(string title, string message, string cancel)
            => Stubs.DeviceHost.ShowDialog(title, message, null, cancel);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        private View content;
        public View Content { get => content; set => content = Adopt(this, content, value); }
        public override IEnumerable<Element> LogicalChildren => One(content);
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);

        private readonly List<Page> pages = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Adopt(this, null, root); pages.Add(root); }

        public Page CurrentPage => pages.LastOrDefault();
        public IReadOnlyList<Page> Pages => pages;
        public override IEnumerable<Element> LogicalChildren => pages;

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (pages.Count < 2) return false;
            pages[pages.Count - 1].Parent = null;
            pages.RemoveAt(pages.Count - 1);
            return true;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false);

        private Page master;
        private Page detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public Page Master { get => master; set => master = Adopt(this, master, value); }
        public Page Detail { get => detail; set => detail = Adopt(this, detail, value); }

        public override IEnumerable<Element> LogicalChildren => One(master).Concat(One(detail));

        protected override bool OnBackButtonPressed()
        {
            if (IsPresented)
            {
                IsPresented = false;
                return true;
            }
            return detail != null && detail.SendBackButtonPressed();
        }
    }

    public class Application : Element
    {
        private Page mainPage;
        private Dictionary<string, object> properties;

        public Application() { Current = this; }

        public static Application Current { get; private set; }

        public Page MainPage { get => mainPage; set => mainPage = Adopt(this, mainPage, value); }

        private static string PropertiesFile => Path.Combine(Stubs.DeviceHost.Home, "app.properties.json");

        // Kept in the device's storage between runs (the app keeps strings).
        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties != null) return properties;
                properties = new Dictionary<string, object>();
                // Values read back from the file are always strings here, while Xamarin.Forms
                // restores saved values with their own types.
                if (File.Exists(PropertiesFile))
                    foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(PropertiesFile)))
                        properties[pair.Key] = pair.Value;
                return properties;
            }
        }

        public Task SavePropertiesAsync()
        {
            Directory.CreateDirectory(Stubs.DeviceHost.Home);
            // Writes the file synchronously, so the returned task is already complete, unlike
            // Xamarin.Forms, which saves in the background.
            File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(Properties));
            return Task.CompletedTask;
        }

        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        internal void SendSleep() { OnSleep(); SavePropertiesAsync(); }
        internal void SendResume() => OnResume();
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();

        // One shared instance of the type that an [assembly: Dependency] names for T.
        public static T Get<T>() where T : class
        {
            lock (instances)
            {
                var implementor = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic)
                    .SelectMany(a => a.GetCustomAttributes<DependencyAttribute>()).Select(d => d.Implementor)
                    .FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (implementor == null) return null;
                if (!instances.TryGetValue(implementor, out var instance))
                    instances[implementor] = instance = Activator.CreateInstance(implementor, true);
                return (T)instance;
            }
        }
    }

    public static class Device
    {
        private static readonly HashSet<Timer> timers = new HashSet<Timer>();

        public static void BeginInvokeOnMainThread(Action action) => Stubs.DeviceHost.Post(action);

        // Calls callback on the UI thread every interval while it returns true.
        public static void StartTimer(TimeSpan interval, Func<bool> callback)
        {
            Timer timer = null;
            timer = new Timer(_ => Stubs.DeviceHost.Post(() =>
            {
                if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
                else lock (timers) { timers.Remove(timer); timer.Dispose(); }
            }));
            lock (timers) timers.Add(timer);
            timer.Change(interval, Timeout.InfiniteTimeSpan);
        }

        // Android's sizes for the named font sizes.
        public static double GetNamedSize(NamedSize size, Type targetElementType)
        {
            switch (size)
            {
                case NamedSize.Micro: return 10;
                case NamedSize.Small: return 14;
                case NamedSize.Medium: return 17;
                case NamedSize.Large: return 22;
                default: return 16;
            }
        }
    }
}
