/*
 * Lets the user choose between alarms and reports configuration, then identify a location by
 * module id or location id, typed in or taken from a barcode scan. It looks that location up on
 * the server and opens the configurations page for it. The constructor reads the alarms and
 * reports masks once and turns each into 1 (available) or 0.1 (unavailable). SelectConfigType
 * copies the chosen type's value into IsEnabledSearch, which Search checks first. Search and
 * ScanBarCode both unsubscribe from sync events before navigating. Initialize reads "Property" and
 * "Local", the keys ScanBarCode sends, plus a "Value" entry.
 */
using System;
using Prism.Commands;
using Prism.Services;
using Xamarin.Forms;
using Prism.Events;
using static FreezerReader.DataTypes;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Communications;
using Prism.Navigation;

namespace FreezerReader.ViewModels
{
    public class ConfigStartViewModel : ViewModelBase
    {

        private string moduleId = string.Empty;
        /// <summary>
        /// Starts at 0, which Search treats the same as null: no location given.
        /// </summary>
        private long? locationId = 0;
        private string model = string.Empty;
        private readonly INewInstallModel NewInstModel;
        private string buttonBorderColorAlarm;
        /// <summary>
        /// Availability levels that are only ever set to 1 or 0.1, so the exact comparisons against
        /// 0.1 and 1 in this class hold.
        /// </summary>
        private double isEnabledAlarm = 1;
        private string configurationType;
        private string buttonBorderColorConfig;
        private double isEnabledConfig = 1;
        private double isEnabledSearch = 1;

        public DelegateCommand SearchCommand { get; private set; }
        public DelegateCommand<string> ScanCommand { get; private set; }
        public DelegateCommand<string> CommandSelectConfigType { get; private set; }
 
        public ConfigStartViewModel(INavigationStack navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator,
                                INewInstallModel newInstallModel, IServerSynch synchService, IDataAccess dataAccess) :
            base(navigationService, pageDialogService, null, synchService, eventAggregator)
        {
            Title = AppResources.menuConfiguration;
            navigationService.InitStackNavigation("ConfigStart");

            NewInstModel = newInstallModel;
            SearchCommand = new DelegateCommand(Search);
            ScanCommand = new DelegateCommand<string>(ScanBarCode);
            CommandSelectConfigType = new DelegateCommand<string>(SelectConfigType);

            //Icono de Refresco
            SetRefreshIcon(CommStatusOption.Current);
            int alarmsMask = PersistentData.GetAlarmsMask();
            int  reportsMask = PersistentData.GetReportsMask();
            // A mask of 0 marks the feature unavailable; any other value makes it available.
            IsEnabledAlarm = ((alarmsMask == 0) ? 0.1 : 1);
            IsEnabledConfig = ((reportsMask == 0) ? 0.1 : 1);
            IsEnabledSearch = IsEnabledAlarm;
            // Alarms is preselected when available; otherwise Reports is preselected, even when
            // reports are unavailable too.
            if (IsEnabledAlarm == 1)
            {
                SelectConfigType("Alarms");
            }
            else
            {
                SelectConfigType("Reports");
            }

            IsBusy = false;
        }

        public string ModuleId
        {
            get
            {
                return moduleId;
            }
            set
            {
                SetProperty(ref moduleId, value);
            }
        }

        public long? LocationId
        {
            get
            {
                return locationId;
            }
            set
            {
                SetProperty(ref locationId, value);
            }
        }

        public string Model
        {
            get
            {
                return model;
            }
            set
            {
                SetProperty(ref model, value);
            }
        }

        public string ButtonBorderColorAlarm
        {
            get
            {
                return buttonBorderColorAlarm;
            }
            set
            {
                SetProperty(ref buttonBorderColorAlarm, value);
            }
        }

        public string ConfigurationType
        {
            get
            {
                return configurationType;
            }
            set
            {
                SetProperty(ref configurationType, value);
            }
        }

        public string ButtonBorderColorConfig
        {
            get
            {
                return buttonBorderColorConfig;
            }
            set
            {
                SetProperty(ref buttonBorderColorConfig, value);
            }
        }

        public double IsEnabledAlarm
        {
            get
            {
                return isEnabledAlarm;
            }
            set
            {
                SetProperty(ref isEnabledAlarm, value);
            }
        }

        public double IsEnabledConfig
        {
            get
            {
                return isEnabledConfig;
            }
            set
            {
                SetProperty(ref isEnabledConfig, value);
            }
        }

        public double IsEnabledSearch
        {
            get
            {
                return isEnabledSearch;
            }
            set
            {
                SetProperty(ref isEnabledSearch, value);
            }
        }

        #region Commands

        private async void Search()
        {
            // IsEnabledSearch is 0.1 when the selected type is unavailable, so the tap does
            // nothing and IsBusy is left untouched.
            if (IsEnabledSearch < 1)
            {
                return;
            }
            // "-" is sent as the module when none was entered, so the search then relies on the
            // location id alone.
            string property = "-";

            //Inicio de la operacion asincrona
            IsBusy = true;

            if (!string.IsNullOrEmpty(ModuleId))
            {
                property = ModuleId;
            }
            else if((LocationId ?? 0) == 0)
            {
                // Reached only when the module id is empty and the location id is null or 0; for
                // example, an empty module with location 0 shows the invalid-location message.
                IsBusy = false;
                ShowFlashMessage(AppResources.flashOrderLocationInvalid, false);
                return;
            }

            if (ConfigurationType == "Alarms" && IsEnabledAlarm == 0.1)
            {
                ShowFlashMessage(AppResources.flashAlarmsNotAvailable, false);
            }
            else if (ConfigurationType == "Reports" && IsEnabledConfig == 0.1)
            {
                ShowFlashMessage(AppResources.flashReportsNotAvailable, false);
            }
            else
            {
                // For example, an empty module with location 42 searches (42, "-"), and module
                // "M1" with no location searches (0, "M1").
                LocationsInfoResponse servResponse = await NewInstModel.SearchLocationAsync(LocationId ?? 0, property);

                //Leemos el resultado
                if (servResponse != null)
                {
                    // A non-OK result code shows the invalid-location message; a null response
                    // means no server reply and gets the no-communications message below.
                    if (servResponse.result != ErrorCode.E_OK)
                    {
                        ShowFlashMessage(AppResources.flashOrderLocationInvalid, false);
                    }
                    else
                    {
                        // Overwrites the entered ids with the values the server resolved, so this
                        // page holds the matched pair before navigating.
                        ModuleId = servResponse.Local.ModuleId;
                        LocationId = servResponse.Local.LocationId;
                        //Unregister Synch event in Order Details
                        ServiceUnsubscribe(syncSubscriptionToken);

                        // Passes the server's location object and the selected type to the
                        // configurations page.
                        await NavigationService.NavigateToAsync("Configurations", new Prism.Navigation.NavigationParameters
                        {
                            { "Location", servResponse.Local },
                            { "ConfigType", ConfigurationType }
                        }
                        );
                    }
                }
                else
                {
                    ShowFlashMessage(AppResources.flashNoComunications, false);
                }
            }
            
            //Fin de la operacion asincrona
            IsBusy = false;
        }

        public async void ScanBarCode(string property)
        {
            IsBusy = true;

            //Unregister Synch event in Order Details
            ServiceUnsubscribe(syncSubscriptionToken);

            // Sends the field being scanned and the current location id, which may be null or 0.
            NavigationParameters navigationParams = new NavigationParameters()
            {
                { "Property", property},
                { "Local", LocationId }
            };

            await NavigationService.NavigateToAsync("ScanBarCode", navigationParams);

            IsBusy = false;
        }
        #endregion

        /// <summary>
        /// Clears both highlight borders, so only the type selected next is highlighted.
        /// </summary>
        private void resetConfigType()
        {
            ButtonBorderColorAlarm = "Transparent";
            ButtonBorderColorConfig = "Transparent";
        }

        /// <summary>
        /// Highlights the chosen button and makes search follow that type's availability. An
        /// unknown type clears both borders and is still stored as ConfigurationType, but leaves
        /// IsEnabledSearch unchanged.
        /// </summary>
        private void SelectConfigType(string type)
        {
            resetConfigType();

            ConfigurationType = type;

            switch (type)
            {
                case "Alarms":
                    ButtonBorderColorAlarm = "#3897F0";
                    IsEnabledSearch = IsEnabledAlarm;
                    break;
                case "Reports":
                    ButtonBorderColorConfig = "#3897F0";
                    IsEnabledSearch = IsEnabledConfig;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a "meter" property copies "Value" into ModuleId; both keys must be present, and
        /// other properties are ignored. A non-null "Local" replaces LocationId, while a missing or
        /// null one keeps the current value.
        /// </summary>
        public override void Initialize(Prism.Navigation.INavigationParameters parameters)
        {
            long? scannedLocationId = null;
            if (parameters.ContainsKey("Property") && parameters.ContainsKey("Value"))
            {
                string property = parameters.GetValue<string>("Property");
                string value = parameters.GetValue<string>("Value");
                if (property == "meter")
                {
                    ModuleId = value;
                }
            }
            if (parameters.ContainsKey("Local"))
            {
                scannedLocationId = parameters.GetValue<long?>("Local");
                if(scannedLocationId != null)
                {
                    LocationId = scannedLocationId.Value;
                }
            }
        }
    }
}
