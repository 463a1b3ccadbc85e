/*
 * Sets up the Prism application on the Unity container. RegisterTypes binds the services and the
 * navigable pages; Prism then calls OnInitialized, which prepares shared state and opens the first
 * page. The start runs in a fixed order: culture, database connection and Database_Init, page
 * attributes, the back-button command, the registration id, the background alarm service, and
 * finally navigation. The static properties are the state that other code reads from App.
 */
using FreezerReader.Communications;
using FreezerReader.Models;
using FreezerReader.Validations;
using FreezerReader.Views;
using Prism;
using Prism.Commands;
using Prism.Events;
using Prism.Ioc;
using SQLite;
using Xamarin.Forms;

namespace FreezerReader
{
    public class App : Prism.Unity.PrismApplication
    {
        // Set by the platform before the App is built (MainActivity: the intent's "Page"): the ctor must not reset it
        public static string CurrentPage { get; set; } = "NewInstall";
        public static bool IsRoot { get; set; } = true;
        public static string Version { get; } = typeof(App).Assembly.GetName().Version.ToString(3);
        /// <summary>
        /// Copied from PersistentData.RegistrationId at start. A value of 0 sends the first
        /// navigation to RegisterApp, and only values above 0 give an entity name and logo.
        /// </summary>
        public static int RegisteredEntity { get; set; }
        /// <summary>
        /// Comes from the platform's ILocalize. It is "pt-PT" when no implementation is registered
        /// or the implementation returns null.
        /// </summary>
        public static string CultureId { get; private set; }
        /// <summary>
        /// Static, so it outlives a rebuilt App. OnInitialized opens the connection only while this
        /// is still null.
        /// </summary>
        public static SQLiteConnection LocalDatabase { get; private set; }
        /// <summary>
        /// Publishes its bool argument on the BackButtonPressedEventArgs event, so subscribers get
        /// the flag the caller passed.
        /// </summary>
        public static DelegateCommand<bool> BackButtonCommand { get; private set; }
        public static int ScreenHeight { get; set; }
        public static int ScreenWidth { get; set; }

        public App(IPlatformInitializer initializer) : base(initializer)
        {
        }

        protected override void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // Register gives a new instance on each resolve. RegisterSingleton gives one instance
            // shared for the container's lifetime.
            containerRegistry.Register<INavigationStack, NavigationStack>();
            containerRegistry.RegisterSingleton<IPagesAttributes, PagesAttributes>();
            containerRegistry.RegisterSingleton<IDataAccess, DataAccess>();
            containerRegistry.RegisterSingleton<IServerSynch, ServerSynch>();
            containerRegistry.Register<IPageValidation, PageValidation>();
            containerRegistry.Register<IOrdersModel, OrdersModel>();
            containerRegistry.Register<IAlarmsModel, AlarmsModel>();
            containerRegistry.Register<ILoginModel, LoginModel>();
            containerRegistry.Register<INewInstallModel, NewInstallModel>();
            containerRegistry.Register<IConfigurationsModel, ConfigurationsModel>();
            containerRegistry.Register<ISupervisorModel, SupervisorModel>();

            // RegisterForNavigation keys each page by its class name. The segments built in
            // OnInitialized ("Master/", "NavigationPage/", page names) must match these names.
            containerRegistry.RegisterForNavigation<NavigationPage>();
            containerRegistry.RegisterForNavigation<Master>();
            containerRegistry.RegisterForNavigation<NewInstall>();
            containerRegistry.RegisterForNavigation<Achievement>();
            containerRegistry.RegisterForNavigation<ConfigStart>();
            containerRegistry.RegisterForNavigation<Alarms>();
            containerRegistry.RegisterForNavigation<Supervisor>();
            containerRegistry.RegisterForNavigation<PendingOrders>();
            containerRegistry.RegisterForNavigation<Login>();
            containerRegistry.RegisterForNavigation<RegisterApp>();
            containerRegistry.RegisterForNavigation<ScanBarCode>();
            containerRegistry.RegisterForNavigation<OrderDetails>();
            containerRegistry.RegisterForNavigation<AlarmDetails>();
            containerRegistry.RegisterForNavigation<Configurations>();
            containerRegistry.RegisterForNavigation<InstallPhotos>();
            containerRegistry.RegisterForNavigation<ImageFullSize>();
            containerRegistry.RegisterForNavigation<GoogleMaps>();
        }

        protected override async void OnInitialized()
        {
            // The ?. and ?? fall back to "pt-PT" when the platform has no ILocalize or the call
            // yields null.
            CultureId = DependencyService.Get<ILocalize>()?.GetCurrentCulture() ?? "pt-PT";
            GlobalCulture.CurrentCultureId = CultureId;

            // A restarted activity can build the App again in the same process; the existing
            // connection is then kept, not reopened.
            if (LocalDatabase == null)
            {
                LocalDatabase = DependencyService.Get<IDatabaseConnection>().DbConnection();
            }
            // Runs on every start, including when the connection was reused, and only after the
            // connection has been set.
            Container.Resolve<IDataAccess>().Database_Init();

            // Menu pages in Master; pages reachable before login out of it; detail pages handle the back key (not root)
            var pagesAttributes = Container.Resolve<IPagesAttributes>();
            foreach (var page in new[] { "NewInstall", "Achievement", "ConfigStart", "Alarms", "Supervisor", "PendingOrders" })
            {
                pagesAttributes.Register(page, true, true, true);
            }
            pagesAttributes.Register("Login", true, false, false);
            pagesAttributes.Register("RegisterApp", true, false, false);
            foreach (var page in new[] { "ScanBarCode", "OrderDetails", "AlarmDetails", "Configurations", "InstallPhotos", "ImageFullSize", "GoogleMaps" })
            {
                pagesAttributes.Register(page, false, false, true);
            }

            var eventAggregator = Container.Resolve<IEventAggregator>();
            BackButtonCommand = new DelegateCommand<bool>(flag => eventAggregator.GetEvent<BackButtonPressedEventArgs>().Publish(flag));

            // Read once per start; later changes to the stored id are not seen here until the App
            // is built again.
            RegisteredEntity = PersistentData.RegistrationId;
            // Background alarm poll (FreezerBroadcastAlarmReceiver): it does nothing until a login stored the credentials
            DependencyService.Get<IAndroidService>()?.StartService("Alarms service started");

            // Example: with RegisteredEntity 0 the first page is "RegisterApp", whatever is
            // stored. When registered but PersistentData.GetData() is null, it is "Login".
            // Otherwise it is CurrentPage, "NewInstall" unless the platform set another.
            string first = RegisteredEntity == 0 ? "RegisterApp" : PersistentData.GetData() == null ? "Login" : CurrentPage;
            // A new stack: the process may build the App again (activity restarted) with the page still on top
            Container.Resolve<INavigationStack>().InitStackNavigation(first);
            var attributes = pagesAttributes.GetAttributes(first);
            // The leading "/" makes Prism replace the whole navigation stack. With both flags set
            // the URI is "/Master/NavigationPage/Alarms"; with neither it is just "/Alarms".
            await NavigationService.NavigateAsync("/" + (attributes.UseMasterPage ? "Master/" : "") + (attributes.UseNavigationPage ? "NavigationPage/" : "") + first);
        }
    }
}
