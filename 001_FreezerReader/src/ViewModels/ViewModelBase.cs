/*
 * Shared base for the app's view models. It holds the injected services and the Title, IsBusy and
 * RefreshIcon properties. When an aggregator is given, it subscribes to sync-status events and the
 * toolbar sync command. A toolbar sync sets the icon to ongoing and awaits the server sync. It
 * then publishes the result, and every subscribed view model updates its icon and may show a flash
 * message. Subclasses call ServiceUnsubscribe before navigating away.
 */
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Commands;
using Prism.Services;
using FreezerReader.Utils;
using FreezerReader.Communications;
using FreezerReader.Resx;

namespace FreezerReader.ViewModels
{
    public class ViewModelBase : BindableBase, INavigationAware, INavigatedAware, IDestructible, IInitialize
    {
        /// <summary>
        /// Stays null when no aggregator is supplied. Subclasses pass it to ServiceUnsubscribe.
        /// </summary>
        protected SubscriptionToken syncSubscriptionToken;

        public ViewModelBase(INavigationStack navigationStackService, IPageDialogService dialogService, IDataAccess dataAccess,
            Communications.IServerSynch serverSynch, IEventAggregator eventAggregator)
        {
            NavigationService = navigationStackService;
            DialogService = dialogService;
            DataService = dataAccess;
            SynchService = serverSynch;
            AggregatorService = eventAggregator;
            // The null-conditional lets view models built without an aggregator skip the
            // subscription.
            syncSubscriptionToken = AggregatorService?.GetEvent<SyncStatusChangedEventArgs>().Subscribe(OnSyncStatusChanged);
            SynchCommand = new DelegateCommand(SyncWithServer);
        }

        protected INavigationStack NavigationService { get; private set; }
        protected IPageDialogService DialogService { get; private set; }
        protected IDataAccess DataService { get; private set; }
        protected Communications.IServerSynch SynchService { get; private set; }
        protected IEventAggregator AggregatorService { get; private set; }

        public DelegateCommand SynchCommand { get; }

        private string title;
        /// <summary>
        /// Pages start busy, and each subclass clears the flag when its loading completes.
        /// </summary>
        private bool isBusy = true;
        private string refreshIcon = "refresh_ok.png";

        public string Title
        {
            get => title;
            set => SetProperty(ref title, value);
        }

        public bool IsBusy
        {
            get => isBusy;
            set => SetProperty(ref isBusy, value);
        }

        public string RefreshIcon
        {
            get => refreshIcon;
            set => SetProperty(ref refreshIcon, value);
        }

        /// <summary>
        /// Current means the status is read from CommControl. Example: Error selects
        /// "refresh_error.png", and any status not listed falls back to "refresh_ok.png".
        /// </summary>
        public void SetRefreshIcon(CommStatusOption status = CommStatusOption.Current)
        {
            if (status == CommStatusOption.Current)
            {
                status = CommControl.GetSyncStatus();
            }
            switch (status)
            {
                case CommStatusOption.Available:
                    RefreshIcon = "refresh_ok.png";
                    break;
                case CommStatusOption.Ongoing:
                    RefreshIcon = "refresh_exec.png";
                    break;
                case CommStatusOption.Error:
                    RefreshIcon = "refresh_error.png";
                    break;
                default:
                    RefreshIcon = "refresh_ok.png";
                    break;
            };
        }


        /// <summary>
        /// Null tokens are skipped, so callers can pass whichever tokens they actually hold.
        /// </summary>
        public void ServiceUnsubscribe(SubscriptionToken SyncToken, SubscriptionToken BackToken = null)
        {
            if(SyncToken != null)
            {
                AggregatorService.GetEvent<SyncStatusChangedEventArgs>().Unsubscribe(SyncToken);
            }
            if (BackToken != null)
            {
                AggregatorService.GetEvent<BackButtonPressedEventArgs>().Unsubscribe(BackToken);
            }
        }

         
        /// <summary>
        /// Does nothing when no sync service was injected. The published event also comes back to
        /// this instance through OnSyncStatusChanged.
        /// </summary>
        public async void SyncWithServer()
        {
            if (SynchService != null)
            {
                SetRefreshIcon(CommStatusOption.Ongoing);
                CommStatusOption result = await SynchService.SynchWithServerAsync(SyncOrigin.Toolbar);
                AggregatorService.GetEvent<SyncStatusChangedEventArgs>()
                    .Publish( new SyncStatusChanged { Origin = SyncOrigin.Toolbar, Status = result });
           }
        }

        /// <summary>
        /// The icon is always refreshed from CommControl. Events with ViewModel origin end there.
        /// Otherwise success shows a short flash, failure a long one, and other statuses show
        /// nothing.
        /// </summary>
        public virtual void OnSyncStatusChanged(SyncStatusChanged newStatus)
        {
            SetRefreshIcon();
            if (newStatus.Origin == SyncOrigin.ViewModel)
                return;
            switch (newStatus.Status)
            {
                case CommStatusOption.Available:
                    ShowFlashMessage(AppResources.flashSynchSucesseful, false);
                    break;
                case CommStatusOption.Error:
                    ShowFlashMessage(AppResources.flashSynchFailed);
                    break;
            };
        }

        public async void ShowErrorAlert(string msg)
        {
            // View models built without a dialog service silently drop alerts.
            if (DialogService == null)
                return;
            await DialogService.DisplayAlertAsync(AppResources.dlgTitleError, msg, AppResources.dlgOptionContinue);
        }

        /// <summary>
        /// Long alerts are the default, and callers pass false for short ones.
        /// </summary>
        public void ShowFlashMessage(string message, bool useLong = true)
        {
            IFlashMessages flash = new Prism.Services.DependencyService().Get<IFlashMessages>();
            if (useLong)
                flash.LongAlert(message);
            else
                flash.ShortAlert(message);
        }

        /// <summary>
        /// Only a true flag triggers the hint to use the page's own buttons.
        /// </summary>
        public void DefaultBackButton(bool flag)
        {
            if (!flag)
                return;
            ShowFlashMessage(AppResources.msgUsePageButtons);
        }
        //-------------------------------------------------------------
        // Required by interfaces
        public virtual void OnNavigatedFrom(INavigationParameters parameters)
        {
        }

        /// <summary>
        /// Empty hooks for Prism's navigation interfaces. Subclasses override only what they need,
        /// as Initialize is overridden in RegisterAppViewModel and ScanBarCodeViewModel.
        /// </summary>
        public virtual void OnNavigatedTo(INavigationParameters parameters)
        {
        }

        public virtual void OnNavigatingTo(INavigationParameters parameters)
        {
        }

        public virtual void Destroy()
        {
        }

        public virtual void Initialize(INavigationParameters parameters)
        {
        }
    }
}
