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
        public static readonly BindableProperty BackgroundImageProperty = BindableProperty.Create(nameof(BackgroundImage), typeof(string), typeof(Page));
        public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page), false);
        public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page), default(Thickness));

        private readonly OwnedList<ToolbarItem> toolbarItems;

        public Page() { toolbarItems = new OwnedList<ToolbarItem>(t => t.Parent = this, t => t.Parent = null); }

        public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
        public string BackgroundImage { get => (string)GetValue(BackgroundImageProperty); set => SetValue(BackgroundImageProperty, value); }
        public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
        public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
        public IList<ToolbarItem> ToolbarItems => toolbarItems;

        internal override IEnumerable<BindableObject> InheritingChildren() => base.InheritingChildren().Concat(toolbarItems);

        public event EventHandler Appearing;
        public event EventHandler Disappearing;

        protected virtual void OnAppearing() { }
        protected virtual void OnDisappearing() { }
        protected virtual bool OnBackButtonPressed() => false;

        public void SendAppearing() { OnAppearing(); Appearing?.Invoke(this, EventArgs.Empty); }
        public void SendDisappearing() { OnDisappearing(); Disappearing?.Invoke(this, EventArgs.Empty); }
        public bool SendBackButtonPressed() => OnBackButtonPressed();

        public Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
            => Stubs.DeviceHost.ShowDialog(title, message, accept, cancel);

        public Task DisplayAlert(string title, string message, string cancel)
            => Stubs.DeviceHost.ShowDialog(title, message, null, cancel);
    }

    [ContentProperty(nameof(Content))]
    public class ContentPage : Page
    {
        public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage), null,
            propertyChanged: (b, o, n) => ContentView.Reparent((Element)b, o, n));

        public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }
        public override IEnumerable<Element> LogicalChildren => Content == null ? Enumerable.Empty<Element>() : new Element[] { Content };
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(Page page) { Page = page; }
        public Page Page { get; }
    }

    public class NavigationPage : Page
    {
        public static readonly BindableProperty HasBackButtonProperty = BindableProperty.CreateAttached("HasBackButton", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);
        public static readonly BindableProperty BarBackgroundColorProperty = BindableProperty.Create(nameof(BarBackgroundColor), typeof(Color), typeof(NavigationPage), Color.Default);
        public static readonly BindableProperty BarTextColorProperty = BindableProperty.Create(nameof(BarTextColor), typeof(Color), typeof(NavigationPage), Color.Default);

        private readonly List<Page> pages = new List<Page>();

        public NavigationPage() { }
        public NavigationPage(Page root) { Push(root); }

        public Color BarBackgroundColor { get => (Color)GetValue(BarBackgroundColorProperty); set => SetValue(BarBackgroundColorProperty, value); }
        public Color BarTextColor { get => (Color)GetValue(BarTextColorProperty); set => SetValue(BarTextColorProperty, value); }
        public Page CurrentPage => pages.LastOrDefault();
        public Page RootPage => pages.FirstOrDefault();
        public IReadOnlyList<Page> Pages => pages;
        public override IEnumerable<Element> LogicalChildren => pages;

        public static bool GetHasBackButton(Page page) => (bool)page.GetValue(HasBackButtonProperty);
        public static void SetHasBackButton(Page page, bool value) => page.SetValue(HasBackButtonProperty, value);
        public static bool GetHasNavigationBar(BindableObject page) => (bool)page.GetValue(HasNavigationBarProperty);
        public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

        public event EventHandler<NavigationEventArgs> Pushed;
        public event EventHandler<NavigationEventArgs> Popped;

        public Task PushAsync(Page page) => PushAsync(page, true);
        public Task PushAsync(Page page, bool animated)
        {
            Push(page);
            Pushed?.Invoke(this, new NavigationEventArgs(page));
            return Task.CompletedTask;
        }

        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated)
        {
            if (pages.Count < 2) return Task.FromResult<Page>(null);
            var page = pages[pages.Count - 1];
            pages.RemoveAt(pages.Count - 1);
            page.Parent = null;
            OnPropertyChanged(nameof(CurrentPage));
            Popped?.Invoke(this, new NavigationEventArgs(page));
            return Task.FromResult(page);
        }

        public async Task PopToRootAsync()
        {
            while (pages.Count > 1) await PopAsync();
        }

        private void Push(Page page)
        {
            pages.Add(page);
            page.Parent = this;
            OnPropertyChanged(nameof(CurrentPage));
        }

        protected override bool OnBackButtonPressed()
        {
            if (CurrentPage != null && CurrentPage.SendBackButtonPressed()) return true;
            if (pages.Count < 2) return false;
            PopAsync();
            return true;
        }
    }

    public class MasterDetailPage : Page
    {
        public static readonly BindableProperty IsPresentedProperty = BindableProperty.Create(nameof(IsPresented), typeof(bool), typeof(MasterDetailPage), false,
            propertyChanged: (b, o, n) => ((MasterDetailPage)b).IsPresentedChanged?.Invoke(b, EventArgs.Empty));

        private Page master;
        private Page detail;

        public bool IsPresented { get => (bool)GetValue(IsPresentedProperty); set => SetValue(IsPresentedProperty, value); }
        public bool IsGestureEnabled { get; set; } = true;
        public Page Master { get => master; set => SetPage(ref master, value); }
        public Page Detail { get => detail; set => SetPage(ref detail, value); }

        public event EventHandler IsPresentedChanged;

        public override IEnumerable<Element> LogicalChildren => new Element[] { master, detail }.Where(p => p != null);

        private void SetPage(ref Page field, Page value, [System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (field != null && field.Parent == this) field.Parent = null;
            field = value;
            if (value != null) value.Parent = this;
            OnPropertyChanged(name);
        }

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
        private ResourceDictionary resources;
        private Dictionary<string, object> properties;

        public Application() { Current = this; }

        public static Application Current { get; set; }

        public Page MainPage
        {
            get => mainPage;
            set
            {
                if (mainPage != null && mainPage.Parent == this) mainPage.Parent = null;
                mainPage = value;
                if (value != null) value.Parent = this;
                OnPropertyChanged();
            }
        }

        public override IEnumerable<Element> LogicalChildren => mainPage == null ? Enumerable.Empty<Element>() : new Element[] { mainPage };

        public ResourceDictionary Resources
        {
            get => resources ?? (resources = new ResourceDictionary());
            set { resources = value; ApplyImplicitStyles(this); }
        }
        internal ResourceDictionary ResourcesOrNull => resources;

        private static string PropertiesFile => Path.Combine(Stubs.DeviceHost.Home, "app.properties.json");

        // Kept in the device's storage between runs.
        public IDictionary<string, object> Properties
        {
            get
            {
                if (properties != null) return properties;
                properties = new Dictionary<string, object>();
                if (File.Exists(PropertiesFile))
                    foreach (var pair in JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(PropertiesFile)))
                        properties[pair.Key] = pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString()
                            : pair.Value.ValueKind == JsonValueKind.True ? true : pair.Value.ValueKind == JsonValueKind.False ? false
                            : pair.Value.ValueKind == JsonValueKind.Number ? (pair.Value.TryGetInt64(out long l) ? l : (object)pair.Value.GetDouble())
                            : pair.Value.ValueKind == JsonValueKind.Null ? null : (object)pair.Value.GetRawText();
                return properties;
            }
        }

        public Task SavePropertiesAsync()
        {
            Directory.CreateDirectory(Stubs.DeviceHost.Home);
            File.WriteAllText(PropertiesFile, JsonSerializer.Serialize(Properties));
            return Task.CompletedTask;
        }

        protected virtual void OnStart() { }
        protected virtual void OnSleep() { }
        protected virtual void OnResume() { }

        public void SendStart() => OnStart();
        public void SendSleep() { OnSleep(); SavePropertiesAsync(); }
        public void SendResume() => OnResume();
    }

    public static class DependencyService
    {
        private static readonly Dictionary<Type, Type> registered = new Dictionary<Type, Type>();
        private static readonly Dictionary<Type, object> instances = new Dictionary<Type, object>();
        private static readonly HashSet<Assembly> scanned = new HashSet<Assembly>();

        public static void Register<T>() where T : class => Register<T, T>();

        public static void Register<T, TImpl>() where T : class where TImpl : class, T
        {
            lock (registered) registered[typeof(TImpl)] = typeof(T);
        }

        // One shared instance of the type that [assembly: Dependency] (or Register) names for T.
        public static T Get<T>() where T : class
        {
            lock (registered)
            {
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    if (scanned.Add(assembly) && !assembly.IsDynamic)
                        foreach (var attribute in assembly.GetCustomAttributes<DependencyAttribute>())
                            registered[attribute.Implementor] = attribute.Implementor;
                var implementor = registered.Keys.FirstOrDefault(t => typeof(T).IsAssignableFrom(t));
                if (implementor == null) return null;
                if (!instances.TryGetValue(implementor, out var instance))
                    instances[implementor] = instance = Activator.CreateInstance(implementor, true);
                return (T)instance;
            }
        }
    }

    public static class Device
    {
        public const string Android = "Android";
        public const string iOS = "iOS";
        public static string RuntimePlatform => Android;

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
                case NamedSize.Body: return 16;
                case NamedSize.Header: return 96;
                case NamedSize.Title: return 24;
                case NamedSize.Subtitle: return 16;
                case NamedSize.Caption: return 12;
                default: return 14;
            }
        }

        public static double GetNamedSize(NamedSize size, Element targetElement) => GetNamedSize(size, targetElement?.GetType());
    }
}
