/*
 * Barcode scanning page that returns its result to the page that opened it. Initialize records
 * which property the caller wants filled, plus optional order and location ids. Navigate stops
 * scanning and goes back, sending the scanned text as Value together with those values. Going back
 * via the command or the hardware back button returns only OrderId. Both exits unsubscribe from
 * the sync and back-button events first.
 */
using Prism.Commands;
using Prism.Events;
using ZXing;
using Xamarin.Forms;
using FreezerReader.Resx;

namespace FreezerReader.ViewModels
{
    public class ScanBarCodeViewModel : ViewModelBase
    {
        /// <summary>
        /// This page subscribes to the hardware back-button event itself, so this token is passed
        /// to ServiceUnsubscribe on every exit.
        /// </summary>
        private readonly SubscriptionToken backSubscriptionToken;
        public Result Result { get; set; } = null;

        private string property = string.Empty;
        /// <summary>
        /// Both default to 0 and are echoed back unchanged if the caller did not supply them.
        /// </summary>
        private int? orderId = 0;
        private int? locationId = 0;

        private bool isAnalyzing = true;
        private bool isScanning = true;

        public DelegateCommand NavigateCommand { get; private set; }
        public DelegateCommand BackCommand { get; private set; }

        public ScanBarCodeViewModel(INavigationStack navigationService, IEventAggregator eventAggregator)
            : base(navigationService, null, null, null, eventAggregator)
        {
            Title = AppResources.tltBarCode;
            backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);
            NavigateCommand = new DelegateCommand(Navigate);
            BackCommand = new DelegateCommand(GoBack);
        }
        private void BackButtonPressed(bool flag)
        {
            // The event reaches every subscriber, so it acts only when this page is the active
            // one.
            if (flag && NavigationService.IsActive("ScanBarCode"))
                GoBack(); 
        }
        private async void GoBack()
        {
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackAsync(new Prism.Navigation.NavigationParameters { { "OrderId", orderId } });
        }

        public override void Initialize(Prism.Navigation.INavigationParameters parameters)
        {
            if (parameters.ContainsKey("Property"))
            {
                // A non-string Property value becomes null through the as cast.
                property = parameters["Property"] as string;
            }
            if (parameters.ContainsKey("OrderId"))
            {
                orderId = parameters.GetValue<int?>("OrderId");
            }
            if (parameters.ContainsKey("Local"))
            {
                locationId = parameters.GetValue<int?>("Local");
            }
        }

        /// <summary>
        /// Navigate reads Result.Text, so Result must already hold a scan.
        /// </summary>
        private async void Navigate()
        {
            // Analysis and scanning are switched off first so no further scans are processed while
            // leaving.
            IsAnalyzing = false;
            IsScanning = false;

            // Unsubscribing and navigating back are done on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
                await NavigationService.NavigateBackAsync(new Prism.Navigation.NavigationParameters {
                    {"Property", property },
                    {"Value", Result.Text },
                    {"OrderId", orderId},
                    { "Local", locationId }
                });
            });
        }

        public bool IsAnalyzing
        {
            get => isAnalyzing;
            set => SetProperty(ref isAnalyzing, value);
        }

        public bool IsScanning
        {
            get => isScanning;
            set => SetProperty(ref isScanning, value);
        }
    }
}
