/*
 * Shows the photos stored for one order and lets the user open any of them full size. Initialize
 * reads the order id from the navigation parameters, loads that order's state through the data
 * service, builds the display address and wires each photo's tap handler to OnTapped. Tapping a
 * photo navigates to the full-size image page with the image name, its saved flag and the order
 * id. Leaving, through the back command or the aggregated back-button event, unsubscribes from
 * events and navigates back with the same order id.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using Xamarin.Forms;
using System.Collections.ObjectModel;
using FreezerReader.Communications;
using Prism.Commands;
using Prism.Services;
using Prism.Events;
using Prism.Navigation;
using FreezerReader.Models;

namespace FreezerReader.ViewModels
{
    public class InstallPhotosViewModel : ViewModelBase
    {
        /// <summary>
        /// Kept so GoBack can hand it to ServiceUnsubscribe and detach the back-button handler
        /// before leaving the page.
        /// </summary>
        private readonly SubscriptionToken backSubscriptionToken;

        #region DelegateCommands
        public DelegateCommand BackCommand { get; private set; }
        #endregion
        /// <summary>
        /// Null until Initialize receives an OrderId parameter; every navigation this view model
        /// starts passes it on unchanged, both to the full-size image page and back to the previous
        /// page.
        /// </summary>
        private int? orderId;

        public InstallPhotosViewModel(INavigationStack navigationService, IPageDialogService pageDialogService,
            IEventAggregator eventAggregator, IDataAccess dataAcess, IServerSynch synchService)
            : base(navigationService, pageDialogService, dataAcess, synchService, eventAggregator)
        {
            Title = Resx.AppResources.tltPhotos;
            backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed); //Assign handler for BackButton
            BackCommand = new DelegateCommand(GoBack);
        }

        #region AggregatorServices

        private void BackButtonPressed(bool flag)
        {
            if (flag && NavigationService.IsActive("InstallPhotos")) GoBack(); //Only assign BackButton camando is Active -- Prevent delayed calling when inactive
        }
        #endregion

         /// <summary>
         /// Initialize replaces this backing field directly, so PhotoList raises no change
         /// notification at that point; Photos is the separate collection built from it for
         /// display.
         /// </summary>
         private List<TapImage> photoList = new List<TapImage>(); //keep it for local comparisons
        public List<TapImage> PhotoList
        {
            get { return photoList; }
            set { SetProperty(ref photoList, value); }
        }
        private ObservableCollection<TapImage> photos;
        public ObservableCollection<TapImage> Photos
        {
            get { return photos; }
            set { SetProperty(ref photos, value); }
        }
        private string address;
        public string Address
        {
            get { return address; }
            set { SetProperty(ref address, value); }
        }

        private LocalDb.Tables.OrdersConfigLocal orderDetails;
        public LocalDb.Tables.OrdersConfigLocal OrderDetails
        {
            get { return orderDetails; }
            set
            {
                SetProperty(ref orderDetails, value);
                // The address is rebuilt only for a non-null value, so setting null leaves the
                // previous Address in place. Optional parts are appended only when non-empty:
                // street "Main St", building "B2", floor "3" and zip "1000-001" give "Main St, B2
                // 3", a line break, then "1000-001".
                if (value != null) { 
                    StringBuilder builder = new StringBuilder();
                    builder.Append(value.StreetName);
                    if (!String.IsNullOrEmpty(value.Building)) builder.Append( ", " + value.Building);
                    if (!String.IsNullOrEmpty(value.Floor)) builder.Append(" " + value.Floor);
                    if (!String.IsNullOrEmpty(value.ZipCode))
                    {
                        builder.AppendLine();
                        builder.Append(value.ZipCode);
                    }
                    Address = builder.ToString();
                }
            }
        }

        private int position;
        public int Position
        {
            get { return position; }
            set { SetProperty(ref position, value); }
        }
        private bool options;
        public bool Options
        {
            get { return options; }
            set { SetProperty(ref options, value); }
        }

        private async void OnTapped(object sender, EventArgs e)
        {
            Options = !Options;
            // The sender must be a TapImage. Initialize attaches this handler only to TapImage
            // instances; any other sender would throw at the cast.
            TapImage image = (TapImage)sender;

            var navigationParams = new NavigationParameters();
            navigationParams.Add("Image", image.Name);
            navigationParams.Add("Saved", image.Saved);
            navigationParams.Add("OrderId", orderId);

            await NavigationService.NavigateToAsync("ImageFullSize", navigationParams);
        }

        private async void GoBack()
        {
            //Unsubscribe
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            var navigationParams = new NavigationParameters();
            navigationParams.Add("OrderId", orderId);
            await NavigationService.NavigateBackAsync(navigationParams);
        }
        public override void Initialize(INavigationParameters parameters)
        {
            //READ PARAMETERS IN
            if (parameters.ContainsKey("OrderId"))
            {
                // The stored value must be non-null, because it is cast to int for the order state
                // lookup below.
                orderId = parameters.GetValue<int?>("OrderId");
                var orderState = DataService.Orders_GetState((int)orderId);
                OrderDetails = orderState.OrderDetails;
                photoList = orderState.Photos;
                if (photoList != null) {
                    // Every handler is attached before Photos is built, so each displayed item
                    // already responds to taps. With a null photo list, Photos keeps its previous
                    // value.
                    foreach (TapImage photo in photoList)
                    {
                        photo.TapClickEventHandler = OnTapped;
                    }
                    Photos = new ObservableCollection<TapImage>(photoList);
                }
            }
        }
    }
}
