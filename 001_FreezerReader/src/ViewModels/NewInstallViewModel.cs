/*
 * Drives a page that creates a new work order (install, read, repair or uninstall) for either a
 * known location ID or a newly entered address. The constructor wires the commands and starts in
 * known-location mode with Install selected. NextCommand runs validation, fills the address from
 * GPS, and resolves the module and model through Search (the server first, then the local order
 * store). It then runs local consistency checks, builds an OrdersConfigLocal and passes it to the
 * model. The back command and the back-button event share Cancel, which leaves new-location mode
 * before it leaves the page.
 */
using System;
using System.Threading.Tasks;
using static FreezerReader.DataTypes;
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Validations;
using FreezerReader.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Xamarin.Forms;

namespace FreezerReader.ViewModels
{
    public class NewInstallViewModel : ViewModelBase
    {
        /// <summary>
        /// Numeric OrdersType of the selected order. It starts as Install, and only SelectOrderType
        /// changes it. Search and Next read it to decide which checks apply.
        /// </summary>
        private int orderTypeId = (int)OrdersType.Install;

        private readonly INewInstallModel NewInstModel;
        private readonly IPageValidation ValidationService;
        private readonly INavigationStack navigationStackService;
        /// <summary>
        /// Token for the back-button subscription. Destroy, Cancel and Next release it together
        /// with the base class's sync token before the page goes away.
        /// </summary>
        private readonly SubscriptionToken backSubscriptionToken;

        private ValidatableObject<string> streetAddr = new ValidatableObject<string>(string.Empty);
        public ValidatableObject<string> StreetAddr
        {
            get => streetAddr;
            set => SetProperty(ref streetAddr, value);
        }
        private ValidatableObject<string> localityAddr = new ValidatableObject<string>(string.Empty);
        public ValidatableObject<string> LocalityAddr
        {
            get => localityAddr;
            set => SetProperty(ref localityAddr, value);
        }
        private ValidatableObject<string> country = new ValidatableObject<string>(string.Empty);
        public ValidatableObject<string> Country
        {
            get => country;
            set => SetProperty(ref country, value);
        }
        private ValidatableObject<string> localId = new ValidatableObject<string>(string.Empty);
        public ValidatableObject<string> LocalId
        {
            get => localId;
            set => SetProperty(ref localId, value);
        }
        private string orderType = "";
        public string OrderType
        {
            get => orderType;
            set => SetProperty(ref orderType, value);
        }
        public DelegateCommand<string> CommandSelectOrderType { get; private set; }
        public DelegateCommand NextCommand { get; private set; }
        public DelegateCommand BackCommand { get; private set; }
        private string buttonBorderColorInstall;
        public string ButtonBorderColorInstall
        {
            get => buttonBorderColorInstall;
            set => SetProperty(ref buttonBorderColorInstall, value);
        }
        private string buttonBorderColorRead;
        public string ButtonBorderColorRead
        {
            get => buttonBorderColorRead;
            set => SetProperty(ref buttonBorderColorRead, value);
        }
        private string buttonBorderColorRepair;
        public string ButtonBorderColorRepair
        {
            get => buttonBorderColorRepair;
            set => SetProperty(ref buttonBorderColorRepair, value);
        }
        private string buttonBorderColorUninstall;
        public string ButtonBorderColorUninstall
        {
            get => buttonBorderColorUninstall;
            set => SetProperty(ref buttonBorderColorUninstall, value);
        }
        public DelegateCommand ClickedNewLocal { get; private set; }
        public DelegateCommand ClickedExistingLocal { get; private set; }
        private string buttonExistingTextColor = "White";
        public string ButtonExistingTextColor
        {
            get => buttonExistingTextColor;
            set => SetProperty(ref buttonExistingTextColor, value);
        }
        private string buttonExistingBackgroundColor = "#3897F0";
        public string ButtonExistingBackgroundColor
        {
            get => buttonExistingBackgroundColor;
            set => SetProperty(ref buttonExistingBackgroundColor, value);
        }
        private string buttonNewTextColor = "DarkGray";
        public string ButtonNewTextColor
        {
            get => buttonNewTextColor;
            set => SetProperty(ref buttonNewTextColor, value);
        }
        private string buttonNewBackgroundColor = "Transparent";
        public string ButtonNewBackgroundColor
        {
            get => buttonNewBackgroundColor;
            set => SetProperty(ref buttonNewBackgroundColor, value);
        }
        private string moduleId = String.Empty;
        public string ModuleId
        {
            get => moduleId;
            set => SetProperty(ref moduleId, value);
        }
        /// <summary>
        /// Model ID resolved by Search. It holds the first sensor's model_id after a successful
        /// server lookup. It is -1 when no module was found for Install or Repair, and -2 for Read
        /// or Uninstall with no local history. Next stores 0 if it is still null.
        /// </summary>
        private int? ModelId = null;
        private string buildingAddr = String.Empty;
        public string BuildingAddr
        {
            get => buildingAddr;
            set => SetProperty(ref buildingAddr, value);
        }
        private string floorAddr = String.Empty;
        public string FloorAddr
        {
            get => floorAddr;
            set => SetProperty(ref floorAddr, value);
        }
        private string zipCode = String.Empty;
        public string ZipCode
        {
            get => zipCode;
            set => SetProperty(ref zipCode, value);
        }
        /// <summary>
        /// True while the page is in known-location mode, where the user types a location ID.
        /// NewLocation and SameLocation only act when this flag is on the opposite side, so
        /// repeated taps do nothing.
        /// </summary>
        private bool knowLocal = true;
        public bool KnowLocal
        {
            get => knowLocal;
            set => SetProperty(ref knowLocal, value);
        }
        private bool wasChanged = true;
        public bool WasChanged
        {
            get => wasChanged;
            set => SetProperty(ref wasChanged, value);
        }

        /// <summary>
        /// Set only when GetGpsAddr obtains a positive latitude and a reverse-geocoded address.
        /// Otherwise both stay null and are written to the order as null.
        /// </summary>
        private decimal? Latitude = null;
        private decimal? Longitude = null;

        /// <summary>
        /// Set through the validation service's NotifyPageError callback that the constructor
        /// installs. Next refuses to continue while it is true.
        /// </summary>
        private bool pageHasErrors = false;
        public bool PageHasErrors
        {
            get => pageHasErrors;
            set => SetProperty(ref pageHasErrors, value);
        }

        public NewInstallViewModel(INavigationStack navigationService, IPageDialogService pageDialogService, INewInstallModel newInstallModel,
            IEventAggregator eventAggregator, IPageValidation pageValidation, IDataAccess dataAccess, IServerSynch synchService)
                : base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
        {
            Title = AppResources.lblNewWorkingOrder;
            navigationStackService = navigationService;
            // Registers this page under the "NewInstall" key with the navigation stack service
            // before any navigation happens from it.
            navigationService.InitStackNavigation("NewInstall");
            ValidationService = pageValidation;
            NewInstModel = newInstallModel;
            // Lets the validation service push its error state into PageHasErrors. Without this,
            // Next would never see validation errors.
            ValidationService.NotifyPageError = (v) => PageHasErrors = v;
            backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);
            NextCommand = new DelegateCommand(Next);
            BackCommand = new DelegateCommand(Cancel);
            CommandSelectOrderType = new DelegateCommand<string>(SelectOrderType);
            ClickedExistingLocal = new DelegateCommand(SameLocation);
            ClickedNewLocal = new DelegateCommand(NewLocation);
            Country.Value = AppResources.defaultCountry;
            SetRefreshIcon(CommStatusOption.Current);
            IsBusy = false;
            // Forces the flag off so that the following SameLocation call passes its guard. It
            // then applies the page defaults and the known-location button colours.
            KnowLocal = false;
            SameLocation();
            // Highlights the Install button and sets orderTypeId and the OrderType label to match
            // the initial field value.
            SelectOrderType("Install");
        }

        public override void Destroy()
        {
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            base.Destroy();
        }

        /// <summary>
        /// Switches to new-location mode. It clears the typed location ID and swaps the highlight
        /// from the existing button to the new one. It also sets App.IsRoot to false; Cancel
        /// reverses all of this through SameLocation.
        /// </summary>
        private void NewLocation()
        {
            if (KnowLocal)
            {
                LocalId.Value = "";
                WasChanged = false;
                KnowLocal = false;
                ButtonExistingTextColor = "DarkGray";
                ButtonExistingBackgroundColor = "Transparent";
                ButtonNewTextColor = "White";
                ButtonNewBackgroundColor = "#3897F0";
                App.IsRoot = false;
            }
        }
        /// <summary>
        /// Returns to known-location mode. It clears every address field and the module ID through
        /// SetPageDefaults, restores the known-location colours and sets App.IsRoot to true.
        /// </summary>
        private void SameLocation()
        {
            if (!KnowLocal)
            {
                SetPageDefaults();
                KnowLocal = true;
                ButtonExistingTextColor = "White";
                ButtonExistingBackgroundColor = "#3897F0";
                ButtonNewTextColor = "DarkGray";
                ButtonNewBackgroundColor = "Transparent";
                App.IsRoot = true;
            }
        }
        /// <summary>
        /// Handler for the aggregated back-button event. Only a true payload triggers Cancel; false
        /// is ignored.
        /// </summary>
        private void BackButtonPressed(bool flag)
        {
            if (flag) Cancel();
        }
        /// <summary>
        /// Prism entry point after navigation. A "Value" parameter, when present, becomes ModuleId;
        /// otherwise ModuleId keeps its current value.
        /// </summary>
        public override void Initialize(INavigationParameters parameters)
        {
            WasChanged = false;
            if (parameters.ContainsKey("Value"))
            {
                ModuleId = parameters.GetValue<string>("Value");
            }
        }

        private void resetOrderType()
        {
            ButtonBorderColorInstall = "Transparent";
            ButtonBorderColorRead = "Transparent";
            ButtonBorderColorRepair = "Transparent";
            ButtonBorderColorUninstall = "Transparent";
        }

        /// <summary>
        /// Resets all four borders and then highlights the one that matches type. A string outside
        /// the four known cases leaves every border transparent, and orderTypeId and OrderType keep
        /// their previous values.
        /// </summary>
        private void SelectOrderType(string type)
        {
            resetOrderType();
            switch (type)
            {
                case "Install":
                    ButtonBorderColorInstall = "#2196F3";
                    orderTypeId = (int)OrdersType.Install;
                    OrderType = AppResources.lblInstall;
                    break;
                case "Read":
                    ButtonBorderColorRead = "#2196F3";
                    orderTypeId = (int)OrdersType.Read;
                    OrderType = AppResources.lblHelpPendingReading;
                    break;
                case "Repair":
                    ButtonBorderColorRepair = "#2196F3";
                    orderTypeId = (int)OrdersType.Repair;
                    OrderType = AppResources.lblHelpPendingRepair;
                    break;
                case "Uninstall":
                    ButtonBorderColorUninstall = "#2196F3";
                    orderTypeId = (int)OrdersType.Uninstall;
                    OrderType = AppResources.lblHelpPendingUninstall;
                    break;
            }
        }

        /// <summary>
        /// Sets Country back to the resource default rather than to empty, so a fresh form still
        /// shows a country.
        /// </summary>
        private void SetPageDefaults()
        {
            LocalId.Value = "";
            ModuleId = String.Empty;
            StreetAddr.Value = String.Empty;
            BuildingAddr = String.Empty;
            FloorAddr = String.Empty;
            LocalityAddr.Value = String.Empty;
            ZipCode = String.Empty;
            Country.Value = AppResources.defaultCountry;
            WasChanged = false;
        }

        /// <summary>
        /// Resolves the module and model for the typed location ID. It returns false, after showing
        /// a flash message and clearing IsBusy, whenever the order cannot go ahead. An empty or
        /// non-numeric ID fails at once, so later parsing in Next can rely on a valid number. For
        /// example, "12a" fails here and no server call is made.
        /// </summary>
        private async Task<bool> Search()
        {
            int locationId = -1;
            IsBusy = true;
            if (String.IsNullOrEmpty(LocalId.Value) || !int.TryParse(LocalId.Value, out locationId))
            {
                IsBusy = false;
                ShowFlashMessage(AppResources.flashOrderLocationInvalid);
                return false;
            }
            // A null result is treated as no server answer, and the code then checks the local
            // order store. A non-null result with an error code means the server answered but did
            // not find a usable location.
            LocationsInfoResponse info = await NewInstModel.SearchLocationAsync(locationId, "-");
            if (info != null)
            {
                if (info.result == ErrorCode.E_OK)
                {
                    ModuleId = info.Local.ModuleId;
                    LocalId.Value = info.Local.LocationId == null ? "" : info.Local.LocationId.ToString();
                    ModelId = info.Local.Config.sensors[0].model_id;
                    StreetAddr.Value = (info.Local.StreetName == null) ? "" : info.Local.StreetName;
                    BuildingAddr = (info.Local.Building == null) ? "" : info.Local.Building;
                    Country.Value = (info.Local.Country == null) ? "" : info.Local.Country;
                    LocalityAddr.Value = (info.Local.Locality == null) ? "" : info.Local.Locality;
                    ZipCode = (info.Local.ZipCode == null) ? "" : info.Local.ZipCode;
                    FloorAddr = (info.Local.Floor == null) ? "" : info.Local.Floor;
                    WasChanged = true;
                    KnowLocal = false;
                }
                else
                {
                    // Read and Uninstall need an existing module, so a failed server lookup stops
                    // them. Install and Repair go on with an empty module ID and model -1.
                    if (orderTypeId == (int)OrdersType.Read || orderTypeId == (int)OrdersType.Uninstall)
                    {
                        IsBusy = false;
                        ShowFlashMessage(AppResources.flashOrderLocationInvalid);
                        return false;
                    }
                    ModuleId = String.Empty;
                    ModelId = -1;
                }
            }
            else
            {
                // Looks up the most recent local order for this location, passing 0 as the first
                // argument.
                OrdersConfigLocal latestOrder = DataService.Orders_GetStatus(0, locationId);
                if (latestOrder != null)
                {
                    // Any existing local order that is not Completed blocks the new order. A
                    // completed Install also blocks a second Install for the same location.
                    if (latestOrder.StatusId != (int)OrdersStatus.Completed)
                    {
                        ShowFlashMessage(AppResources.flashNoComunications);
                        IsBusy = false;
                        return false;
                    }
                    if (latestOrder.TypeId == (int)OrdersType.Install && orderTypeId == (int)OrdersType.Install)
                    {
                        IsBusy = false;
                        ShowFlashMessage(AppResources.flashInstallationInvalid);
                        return false;
                    }
                    ModuleId = latestOrder.ModuleId;
                    ModelId = latestOrder.ModelId;
                }
                else if (orderTypeId == (int)OrdersType.Read || orderTypeId == (int)OrdersType.Uninstall)
                {
                    ModuleId = AppResources.lblNotAvailable;
                    ModelId = -2;
                }
                else
                {
                    ModuleId = String.Empty;
                    ModelId = -1;
                }
            }
            IsBusy = false;
            return true;
        }

        /// <summary>
        /// Reverse-geocodes the device position into the address fields and stores the coordinates.
        /// The lookup only runs when the latitude is above zero, so a null reading or a latitude of
        /// -34 leaves the address unchanged. It returns true on every path, so Next never stops
        /// here.
        /// </summary>
        private async Task<bool> GetGpsAddr()
        {
            IsBusy = true;
            GetDeviceCoordinates deviceCoordinates = new GetDeviceCoordinates(new Prism.Services.DependencyService());
            GpsData coordinates = deviceCoordinates.GetCoordinates();
            if (coordinates?.Latitude > 0)
            {
                // A null geocoder response leaves the address fields and coordinates untouched.
                LocationsInfoResponse response = await GeoConverter.AddressGet((decimal)coordinates.Latitude, (decimal)coordinates.Longitude);
                if (response != null)
                {
                    StreetAddr.Value = response.Local.StreetName;
                    BuildingAddr = response.Local.Building;
                    FloorAddr = response.Local.Floor;
                    LocalityAddr.Value = response.Local.Locality;
                    ZipCode = response.Local.ZipCode;
                    Country.Value = response.Local.Country;
                    Latitude = (decimal)coordinates.Latitude;
                    Longitude = (decimal)coordinates.Longitude;
                }
            }
            IsBusy = false;
            return true;
        }

        /// <summary>
        /// Shared by BackCommand and the back-button event. It waits 10 ms with IsBusy set before
        /// acting. In new-location mode it only switches back to known-location mode and stays on
        /// the page. Otherwise it releases both subscriptions and navigates back.
        /// </summary>
        private async void Cancel()
        {
            IsBusy = true;
            await Task.Delay(10);
            if (!KnowLocal)
            {
                SameLocation();
            }
            else
            {
                ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
                await NavigationService.NavigateBackAsync();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Validation errors stop the command before IsBusy is set. A failed Search also stops it,
        /// and Search has already cleared IsBusy on those paths.
        /// </summary>
        private async void Next()
        {
            ValidationService.ShowErrors = true;
            if (PageHasErrors) return;
            IsBusy = true;
            // Runs before Search, so when the server finds the location, its address replaces the
            // GPS address.
            await GetGpsAddr();
            if (!await Search()) return;

            // Builds the order with OrderId 0 and StatusId 0. The due date is three days after the
            // current UTC time. AssignedFont depends on the user's full name: an 11-character name
            // gives "Small" and a 10-character one gives "Medium".
            OrdersConfigLocal order = new OrdersConfigLocal()
            {
                OrderId = 0,
                StatusId = 0,
                TypeId = (short)orderTypeId,
                Priority = 1,
                StreetName = streetAddr.Value,
                Building = buildingAddr,
                Floor = floorAddr,
                Locality = LocalityAddr.Value,
                ZipCode = zipCode,
                Country = country.Value,
                AssignedTo = PersistentData.GetUserId(),
                AssignedName = PersistentData.GetUserFullName(),
                AssignedDate = DateTime.UtcNow,
                DueDate = DateTime.UtcNow.AddDays(3),
                AssignedFont = PersistentData.GetUserFullName().Length > 10 ? "Small" : "Medium",
                LocationId = string.IsNullOrEmpty(LocalId.Value) ? 0 : Int32.Parse(LocalId.Value),
                ModuleId = ModuleId,
                ModelId = ModelId.GetValueOrDefault(),
                ZoneId = 0,
                Latitude = Latitude,
                Longitude = Longitude
            };

            String response = String.Empty;
            // Checks only apply when KnowLocal is false, which after Search means the server found
            // the location or the user is in new-location mode. An empty response string means no
            // objection was found.
            if (!KnowLocal)
            {
                OrdersConfigLocal latestOrder = DataService.Orders_GetStatus(0, order.LocationId);
                if (latestOrder != null)
                {
                    if (latestOrder.StatusId != (int)OrdersStatus.Completed)
                    {
                        response = AppResources.flashOrderPending;
                    }
                    else
                    {
                        // On a completed previous order, Install is refused when a module ID is
                        // already known. Read, Repair and Uninstall are refused when there is
                        // none.
                        switch ((OrdersType)order.TypeId)
                        {
                            case OrdersType.Install:
                                if (!String.IsNullOrEmpty(order.ModuleId)) response = AppResources.flashInstallationInvalid;
                                break;

                            case OrdersType.Read:
                            case OrdersType.Repair:
                            case OrdersType.Uninstall:
                                if (String.IsNullOrEmpty(order.ModuleId)) response = AppResources.flashLocIdNotFound;
                                break;
                        }
                    }
                }
                // Repair orders in this mode are always saved with an empty module ID, even after
                // the check above used one.
                if (order.TypeId == (int)OrdersType.Repair) order.ModuleId = string.Empty;
            }
            // The model's CreateNewOrder also reports failure as a non-empty message. An empty
            // string means the order was created.
            if (String.IsNullOrEmpty(response)) response = NewInstModel.CreateNewOrder(order);
            if (String.IsNullOrEmpty(response))
            {
                // On success it clears saved state for order.OrderId, releases the subscriptions
                // and opens OrderDetails with that ID. The ID is the value in the order after
                // CreateNewOrder returns.
                DataService.Orders_DeleteState(order.OrderId);
                ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
                await NavigationService.NavigateToAsync("OrderDetails", new NavigationParameters { { "OrderId", order.OrderId } });
            }
            else
            {
                // On any refusal the page returns to known-location mode and shows the message,
                // leaving the typed fields as they are.
                KnowLocal = true;
                ShowFlashMessage(response);
            }
            IsBusy = false;
        }
    }
}
