/*
 * Shows a location on a map and then returns to the previous page. Initialize takes the location
 * either from a stored order (found by OrderId) or from a LocAddress parameter and copies it into
 * address.Local. ShowMap then picks coordinates and raises ShowMapEvt so its subscribers can draw
 * the map. When there are no coordinates, they are geocoded from the street address. If that
 * fails, a flash message is shown and GoBack leaves the page, passing OrderId back.
 */
using FreezerReader.LocalDb.Tables;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using System;
using static FreezerReader.DataTypes;

namespace FreezerReader.ViewModels
{
    public class GoogleMapsViewModel : ViewModelBase
    {
        #region Local Properties
        /// <summary>
        /// Kept so that GoBack can drop the hardware back-button subscription when leaving.
        /// </summary>
        private SubscriptionToken backSubscriptionToken;
        /// <summary>
        /// Stays 0 when no OrderId parameter arrived, and GoBack still sends it back under the
        /// OrderId key.
        /// </summary>
        private int orderId;
        /// <summary>
        /// Created once, and only its Local member is replaced, so ShowMap reads the location that
        /// Initialize chose.
        /// </summary>
        private readonly LocationsInfoResponse address = new LocationsInfoResponse();
        #endregion
        #region Public Properties
        public DelegateCommand BackCommand { get; private set; }
        #endregion
        #region Constructors
        public GoogleMapsViewModel(INavigationStack navigationService,
                                  IEventAggregator eventAggregator,
                                  IDataAccess dataAccess,
                                  Communications.IServerSynch synchService) : base(navigationService, null, dataAccess, synchService, eventAggregator)
        {
            backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);
            BackCommand = new DelegateCommand(GoBack);
        }
        #endregion
        /// <summary>
        /// Forces GoBack() to run on HW BackButton Pressed
        /// </summary>
        private void BackButtonPressed(bool flag)
        {
            // Every subscriber receives the back event, so this check limits the reaction to when
            // the GoogleMaps page is the one showing.
            if (flag && NavigationService.IsActive("GoogleMaps"))
            {
                GoBack();
            }
        }
        /// <summary>
        /// Navigate back to Previous page
        /// </summary>
        private async void GoBack()
        {
            // Unsubscribing first stops later back-button events from calling GoBack again on this
            // instance.
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackAsync(new NavigationParameters { { "OrderId", orderId } });
        }


        /// <summary>
        /// Executes at Page Creation
        /// </summary>
        /// <param name="parameters">Navigation Parameters</param>
        public override void Initialize(INavigationParameters parameters)
        {
            // An order id takes precedence over LocAddress. When neither key is present, the
            // method returns and no map is shown.
            if (parameters.ContainsKey("OrderId"))
            {
                orderId = parameters.GetValue<int?>("OrderId").Value;
                var state = DataService.Orders_Get(orderId);
                if (state != null)
                {
                    // If no order is stored under that id, address.Local is left as it was.
                    address.Local = MapClasses.Mapper.Map<OrdersConfigLocal, LocationsDevice>(state);
                }
            } 
            else if (parameters.ContainsKey("LocAddress"))
            {
                var loc = parameters.GetValue<LocationsInfoResponse>("LocAddress");
                address.Local = loc.Local;
            }
            else
            {
                return;
            }
            ShowMap();
        }

        private async void ShowMap()
        {
            var result = ErrorCode.E_OK;
            // A null coordinate counts as 0. For example, Latitude null and Longitude null give 0
            // and 0, so the address is geocoded. Latitude 0 and Longitude 5 use the stored pair,
            // with GetValueOrDefault turning any null into 0.
            if (((address?.Local.Latitude ?? 0) == 0) && ((address?.Local.Longitude ?? 0) == 0))
            {
                // Geocodes from street, building, locality and zip code. The result carries a
                // status plus latitude, longitude and a formatted address.
                var coordinates = await Communications.GeoConverter.PositionGet(address.Local.StreetName, address.Local.Building, address.Local.Locality, address.Local.ZipCode);
                if (coordinates.result == ErrorCode.E_OK)
                {
                    MapEventArgs arg = new MapEventArgs
                    {
                        Latitude = coordinates.latitude,
                        Longitude = coordinates.longitude,
                        Label = "Local = " + address.Local.LocationId,
                        Info = coordinates.formatedAddress,
                    };
                    showMapEvt?.Invoke(this, arg);
                }
                else
                {
                    // Keeping the failed status makes the final check show the no-GPS message and
                    // leave the page.
                    result = coordinates.result;
                }
            }
            else
            {
                MapEventArgs arg = new MapEventArgs
                {
                    Latitude = address.Local.Latitude.GetValueOrDefault(),
                    Longitude = address.Local.Longitude.GetValueOrDefault(),
                    Label = "Local = " + address.Local.LocationId,
                    Info = address.Local.StreetName + " " + address.Local.Building,
                };
                showMapEvt?.Invoke(this, arg);
            }
            IsBusy = false;
            if (result != ErrorCode.E_OK)
            {
                // Shown after IsBusy is cleared. GoBack then returns to the previous page with the
                // order id.
                ShowFlashMessage(Resx.AppResources.flashNoGps, true);
                GoBack();
            }
         }
        #region Local Events
        /// <summary>
        /// Backing delegate for ShowMapEvt. ShowMap raises it with the coordinates, a label built
        /// from the location id and an info line.
        /// </summary>
        EventHandler<MapEventArgs> showMapEvt;
        internal event EventHandler<MapEventArgs> ShowMapEvt
        {
            add => showMapEvt += value;
            remove => showMapEvt -= value;
        }
        #endregion
    }
}
