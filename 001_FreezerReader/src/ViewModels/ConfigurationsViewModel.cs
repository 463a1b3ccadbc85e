using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Utils;
using FreezerReader.Validations;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using static FreezerReader.DataTypes;

namespace FreezerReader.ViewModels
{
    /// <summary>
    /// ViewModel for Configurations View
    /// </summary>
    public class ConfigurationsViewModel : ViewModelBase
    {
        #region Local Properties
        /// <summary>
        /// Validation Service
        /// </summary>
        private readonly IPageValidation ValidationService;

        /// <summary>
        /// Configurations Model
        /// </summary>
        private readonly IConfigurationsModel ConfigModel;

        /// <summary>
        /// Local Single Location
        /// </summary>
        private LocationsDevice local = null;

        /// <summary>
        /// Subscription Token for on page BackButton
        /// </summary>
        private readonly SubscriptionToken backSubscriptionToken;

        /// <summary>
        /// Local copy of communication Schedule
        /// </summary>
        private ValidatableObject<int> localCommFreqSelectIx = new ValidatableObject<int>(-1);
        /// <summary>
        /// Local copy of read interval Schedule
        /// </summary>
        private ValidatableObject<int> localReadFreqSelectIx = new ValidatableObject<int>(-1);
        /// <summary>
        /// Local copy of alarms priority selection
        /// </summary>
        private ValidatableObject<int> localAlarmPriSelectIx = new ValidatableObject<int>(-1);

        /// <summary>
        /// Compared with deviceView.CommTime in GoBack to detect unsaved edits.
        /// </summary>
        private TimeSpan commTime;

        /// <summary>
        /// The backing field is changed only through the CurSubPage setter, apart from this
        /// default.
        /// </summary>
        private SubPage curSubPage = SubPage.ConfigSubPage;

        /// <summary>
        /// Working copy edited by the alarm dialog and passed to Alarms_SaveConfig. ObsAlarms is
        /// always rebuilt from it.
        /// </summary>
        private List<AlarmsConfigView> alarmsList;

        private ObservableCollection<AlarmsConfigView> obsAlarms;

        /// <summary>
        /// Values as loaded. GoBack compares the edited values against this. It stays null until
        /// Initialize has finished loading.
        /// </summary>
        private DevicesConfigView deviceView;

        private List<CommFreqOptions> commFreqOptList;
        
        private List<ReadFreqOptions> readFreqOptList;
        
        private List<AlarmPriority> alarmsPriList;
        
        private string alarmeType;
        
        private int alarmTypeId;
        
        private bool isalarmRepeated;
        
        private string lastChange;
        
        private string lastChangeMod;
        
        private string model;
        
        private string userChange;
        
        private string userChangeMod;
        
        private string address;
        
        private bool pageHasErrors;
        
        private string confType = AppResources.lblMeterConf;
        
        private bool isMeterConfVisible = true;
        
        private bool isAlarmConfVisible;
        
        private string meterId = string.Empty;
        
        private long locationId;
        
        private string configType;
        
        private string buttonConfigTextColor = "White";
        
        private string buttonConfigBackgroundColor = "#3897F0";
        
        private string buttonAlarmTextColor = "DarkGray";
        
        private string buttonAlarmBackgroundColor = "Transparent";
        
        private string imageStatus = "state_verifying";
        
        private bool isAlarmActive;

        private bool isAlarmPriority;

        /// <summary>
        /// Page state saved before opening maps. Initialize restores it when no "Location"
        /// parameter arrives.
        /// </summary>
        private LocationsConfigLocal state;

        private bool isConfVisible;


        /// <summary>
        /// Prism Delegate Command for Select Meter Config Button press
        /// </summary>
        public DelegateCommand SelMeterConfCmd { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Select Alarm Config Button press
        /// </summary>
        public DelegateCommand SelAlarmsConfCms { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Maps Button press
        /// </summary>
        public DelegateCommand MapsCommand { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Back Button press
        /// </summary>
        public DelegateCommand BackCommand { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Accept Button press
        /// </summary>
        public DelegateCommand AcceptCommand { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Close Button press
        /// </summary>
        public DelegateCommand CloseCommand { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Cancel Button press
        /// </summary>
        public DelegateCommand CancelAllCommand { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Save Button press
        /// </summary>
        public DelegateCommand SaveCommand { get; private set; }
        /// <summary>
        /// Prism Delegate Command for Alarm Selection Button press
        /// </summary>
        public DelegateCommand<AlarmsConfigView> SelectAlarmCommand { get; private set; }
        #endregion
        #region Public Properties

        /// <summary>
        /// Communications Schedule
        /// </summary>
        public ValidatableObject<int> LocalCommFreqSelectIx
        {
            get { return localCommFreqSelectIx; }
            set => SetProperty(ref localCommFreqSelectIx, value);
        }
        public ValidatableObject<int> LocalReadFreqSelectIx
        {
            get => localReadFreqSelectIx;
            set => SetProperty(ref localReadFreqSelectIx, value);
        }
        public ValidatableObject<int> LocalAlarmPriSelectIx
        {
            get => localAlarmPriSelectIx;
            set => SetProperty(ref localAlarmPriSelectIx, value);
        }


        /// <summary>
        /// Communications Time
        /// </summary>
        public TimeSpan CommTime
        {
            get { return commTime; }
            set => SetProperty(ref commTime, value);
        }
        /// <summary>
        /// Home Subpage selector to change subpage display
        /// </summary>
        public SubPage CurSubPage
        {
            // Does not raise change notification for CurSubPage itself. The Show methods update
            // the bound visibility and colors instead.
            get => curSubPage;
            set
            {
                switch (value)
                {
                    case SubPage.ConfigSubPage:
                        ShowConfigSubpage();
                        break;
                    case SubPage.AlarmsSubPage:
                        ShowAlarmsSubpage();
                        break;
                    default:
                        // Values outside the enum, such as 0 from an empty saved state, leave the
                        // subpage unchanged.
                        return;
                }
                curSubPage = value;
            }
        }
        /// <summary>
        /// Alarms List for selected Module Id
        /// </summary>
        public ObservableCollection<AlarmsConfigView> ObsAlarms
        {
            get => this.obsAlarms;
            set => SetProperty(ref obsAlarms, value);
        }

        /// <summary>
        /// Configuration Frequency Option Available Options
        /// </summary>
        public List<CommFreqOptions> CommFreqOptList
        {
            get => commFreqOptList;
            set => SetProperty(ref commFreqOptList, value);
        }

        /// <summary>
        /// Reading Frequency Option Available Options
        /// </summary>
        public List<ReadFreqOptions> ReadFreqOptList
        {
            get => readFreqOptList;
            set => SetProperty(ref readFreqOptList, value);
        }
        /// <summary>
        /// Alarms Priority Option Available Options
        /// </summary>
        public List<AlarmPriority> AlarmsPriList
        {
            get => alarmsPriList;
            set => SetProperty(ref alarmsPriList, value);
        }
        /// <summary>
        /// Alarm Name for selected alarm
        /// </summary>
        public string AlarmeType
        {
            get => alarmeType;
            set => SetProperty(ref alarmeType, value);
        }
        /// <summary>
        /// Alarm Type Id
        /// </summary>
        public int AlarmTypeId
        {
            get => alarmTypeId;
            set => SetProperty(ref alarmTypeId, value);
        }
        /// <summary>
        /// Defines if Alarms are repeating
        /// </summary>
        public bool IsAlarmRepeated
        {
            get => isalarmRepeated;
            set => SetProperty(ref isalarmRepeated, value);
        }
        /// <summary>
        /// Last Change Date from Server
        /// </summary>
        public string LastChange
        {
            get => lastChange;
            set => SetProperty(ref lastChange, value);
        }
        /// <summary>
        /// Last Change Date From local modifications
        /// </summary>
        public string LastChangeMod
        {
            get => lastChangeMod;
            set => SetProperty(ref lastChangeMod, value);
        }
        /// <summary>
        /// Module Device Model
        /// </summary>
        public string Model
        {
            get => model;
            set => SetProperty(ref model, value);
        }
        /// <summary>
        /// User change Name from Server
        /// </summary>
        public string UserChange
        {
            get => userChange;
            set => SetProperty(ref userChange, value);
        }
        /// <summary>
        /// User change Name from local Modifications
        /// </summary>
        public string UserChangeMod
        {
            get => userChangeMod;
            set => SetProperty(ref userChangeMod, value);
        }
        /// <summary>
        /// Device installation Location Address
        /// </summary>
        public string Address
        {
            get => address;
            set => SetProperty(ref address, value);
        }
        /// <summary>
        /// Configuration SubPage Selector
        /// </summary>
        public string ConfType
        {
            get => confType;
            set => SetProperty(ref confType, value);
        }
        /// <summary>
        /// To Display error on page 
        /// </summary>
        public bool PageHasErrors
        {
            get => pageHasErrors;
            set => SetProperty(ref pageHasErrors, value);
        }
        /// <summary>
        /// false to hide Meter Configuration
        /// </summary>
        public bool IsMeterConfVisible
        {
            get => isMeterConfVisible;
            set => SetProperty(ref isMeterConfVisible, value);
        }
        /// <summary>
        /// false to hide Alarm Configuration
        /// </summary>
        public bool IsAlarmConfVisible
        {
            get => isAlarmConfVisible;
            set => SetProperty(ref isAlarmConfVisible, value);
        }
        /// <summary>
        /// Selected Module Id
        /// </summary>
        public string ModuleId
        {
            get => meterId;
            set => SetProperty(ref meterId, value);
        }
        /// <summary>
        /// Selected Location Id 
        /// </summary>
        public long LocationId
        {
            get => locationId;
            set => SetProperty(ref locationId, value);
        }
        /// <summary>
        /// Provides text color for Meter Configuration Button
        /// </summary>
        public string ButtonConfigTextColor
        {
            get => buttonConfigTextColor;
            set => SetProperty(ref buttonConfigTextColor, value);
        }
        /// <summary>
        /// Provides background color for Meter Configuration Button
        /// </summary>
        public string ButtonConfigBackgroundColor
        {
            get => buttonConfigBackgroundColor;
            set => SetProperty(ref buttonConfigBackgroundColor, value);
        }
        /// <summary>
        /// Provides text color for Alarms Configuration Button
        /// </summary>
        public string ButtonAlarmTextColor
        {
            get => buttonAlarmTextColor;
            set => SetProperty(ref buttonAlarmTextColor, value);
        }
        /// <summary>
        /// Provides background color for Alarms Configuration Button
        /// </summary>
        public string ButtonAlarmBackgroundColor
        {
            get => buttonAlarmBackgroundColor;
            set => SetProperty(ref buttonAlarmBackgroundColor, value);
        }
        /// <summary>
        /// Provides Image for Change status 
        /// </summary>
        public string ImageStatus
        {
            get => imageStatus;
            set => SetProperty(ref imageStatus, value);
        }
        /// <summary>
        /// key to select initial page
        /// </summary>
        public string ConfigType
        {
            get => configType;
            set => SetProperty(ref configType, value);
        }
        /// <summary>
        /// Global is Alarm Active 
        /// </summary>
        public bool IsAlarmActive
        {
            get => isAlarmActive;
            set => SetProperty(ref isAlarmActive, value);
        }
        /// <summary>
        /// Global is Alarm Priority Active 
        /// </summary>
        public bool IsAlarmPriority
        {
            get => isAlarmPriority;
            set => SetProperty(ref isAlarmPriority, value);
        }
        /// <summary>
        /// Global is Dialog Visible
        /// </summary>
        public bool IsConfVisible
        {
            get => isConfVisible;
            set => SetProperty(ref isConfVisible, value);
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Constructor for ConfigurationsViewModel
        /// </summary>
        /// <param name="navigationService">Prism Navigation Stack</param>
        /// <param name="pageDialogService">Dialog Service</param>
        /// <param name="eventAggregator">Subscribe to Events</param>
        /// <param name="confModel">Service to deal with Config Data</param>
        /// <param name="pageValidation">Service to validate page properties</param>
        /// <param name="dataAccess">for direct access to Local Database</param>
        /// <param name="synchService">Syncronization Service</param>
        public ConfigurationsViewModel(INavigationStack navigationService,
                                       IPageDialogService pageDialogService,
                                       IEventAggregator eventAggregator,
                                       IConfigurationsModel confModel,
                                       IPageValidation pageValidation,
                                       IDataAccess dataAccess,
                                       IServerSynch synchService) 
            : base(navigationService,  pageDialogService, dataAccess, synchService, eventAggregator)
        {
            Title = AppResources.menuConfiguration;
            ConfigModel = confModel;
            ValidationService = pageValidation;
            // The validation service reports page-wide error state through this callback.
            ValidationService.NotifyPageError = (v) => PageHasErrors = v;
            // The back-button event is global. Every exit path (CancelAll, Save, GoBack)
            // unsubscribes it together with sync.
            backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);

            // --------------------------------
            // Link Page Controls
            // --------------------------------
            BackCommand = new DelegateCommand(GoBack);
            SelMeterConfCmd = new DelegateCommand(SelectMeterConf);
            SelAlarmsConfCms = new DelegateCommand(SelectAlarmConf);
            SelectAlarmCommand = new DelegateCommand<AlarmsConfigView>(SelectAlarm, CanSelect);
            MapsCommand = new DelegateCommand(Maps);
            AcceptCommand = new DelegateCommand(AcceptChanges);
            CloseCommand = new DelegateCommand(CancelChanges);
            CancelAllCommand = new DelegateCommand(CancelAll);
            SaveCommand = new DelegateCommand(Save);
            // Validations are attached to the index objects before Initialize assigns their
            // values.
            SetValidatedProperties();
            // Stays busy until Initialize finishes loading.
            IsBusy = true;
        }

        /// <summary>
        /// Leaves without asking and without saving anything.
        /// </summary>
        private async void CancelAll()
        {
            IsBusy = true;
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackRootAsync();
            IsBusy = false;
        }

        /// <summary>
        /// Saves only the subpage currently shown. Edits made on the other subpage are not saved.
        /// </summary>
        private async void Save()
        {
            IsBusy = true;
            if (CurSubPage == SubPage.ConfigSubPage)
            {
                // Both indexes must be within their option lists. The initial -1 would throw here.
                ConfigModel.Devices_SaveConfig(locationId, CommTime, CommFreqOptList[LocalCommFreqSelectIx.Value].value, ReadFreqOptList[LocalReadFreqSelectIx.Value].value);
            }
            else if (CurSubPage == SubPage.AlarmsSubPage)
            {
                ConfigModel.Alarms_SaveConfig(locationId, alarmsList);
            }
            // Awaited before leaving so the saved changes are pushed before the page goes away.
            await SynchService.SynchWithServerAsync(SyncOrigin.ViewModel);
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackRootAsync();
            IsBusy = false;
        }

        private bool CanSelect(AlarmsConfigView arg)
        {
            // Blocks opening another alarm while the dialog is visible.
            return !IsConfVisible;
        }


        private void CancelChanges()
        {
            IsConfVisible = false;
        }

        /// <summary>
        /// Accept changes from local Dialog
        /// </summary>
        private void AcceptChanges() 
        {
            bool changed = false;
            // AlarmTypeId must come from a row of alarmsList, as SelectAlarm sets it. An unknown
            // id gives -1 and the indexer throws.
            var index = alarmsList.FindIndex((al) => al.AlarmType == AlarmTypeId);
            AlarmsConfigView alarm = alarmsList[index];
            if (alarm.Active != IsAlarmActive)
            {
                alarm.Active = IsAlarmActive;
                alarm.ImageState = IsAlarmActive ? "order_alarm" : "order_report";
                changed = true;
            }
            if (alarm.Priority != IsAlarmPriority)
            {
                alarm.Priority = IsAlarmPriority;
                alarm.ImagePriority = IsAlarmPriority ? "order_live" : "order_delay";
                changed = true;
            }
            if (alarm.Repeated != IsAlarmRepeated)
            {
                alarm.Repeated = IsAlarmRepeated;
                alarm.ImageRepeated = IsAlarmRepeated ? "order_repeat" : "";
                changed = true;
            }
            if (changed)
            {
                // GoBack reads this flag to decide whether to ask before discarding.
                alarm.Changed = true;
                alarm.ImagePending = "state_verifying";
                // Writes the row back into alarmsList.
                alarmsList[index] = alarm;
                // A new collection makes the list show the updated icons.
                ObsAlarms = new ObservableCollection<AlarmsConfigView>(alarmsList);
            }
            IsConfVisible = false;
        }

        /// <summary>
        /// Define validations for Programmable Parameters
        /// </summary>
        private void SetValidatedProperties()
        {
            // Each index object is registered with the service before its rule is added.
            ValidationService.AddProperty(localCommFreqSelectIx);
            localCommFreqSelectIx.Validations.Add(new IsPositiveNumber<int>() { ErrorMessage = AppResources.errorModelNotSelected });

            ValidationService.AddProperty(localReadFreqSelectIx);
            localReadFreqSelectIx.Validations.Add(new IsPositiveNumber<int>() { ErrorMessage = AppResources.errorModelNotSelected });

            ValidationService.AddProperty(localAlarmPriSelectIx);
            localAlarmPriSelectIx.Validations.Add(new IsPositiveNumber<int>() { ErrorMessage = AppResources.errorModelNotSelected });

        }
        #endregion

        /// <summary>
        /// Executes when the Page Appears
        /// </summary>
        /// <param name="parameters">For selected Location</param>
        public override async void Initialize(INavigationParameters parameters)
        {
            IsBusy = true;
            // Option lists are loaded before the selected indexes are assigned in this method.
            CommFreqOptList = ConfigModel.Devices_GetCommOptions();
            ReadFreqOptList = ConfigModel.Devices_GetReadOptions();
            AlarmsPriList = ConfigModel.Alarms_GetPriorities();
            // Check if Navigation Parameter exists and convert it to Local Location
            if (parameters.ContainsKey("Location"))
            {
                // A "Location" parameter means a fresh entry from search: state is built from it
                // and starts on the config subpage.
                local = parameters.GetValue<LocationsDevice>("Location");
                if (local != null)
                {
                    state = MapClasses.Mapper.Map<LocationsDevice, LocationsConfigLocal>(local);
                    state.CurSubPage = (int)SubPage.ConfigSubPage;
                }
            } 
            else
            {
                // Without "Location", the state saved by Maps is restored together with its
                // subpage.
                state = DataService.Locations_GetState();
                if (state != null) CurSubPage = (SubPage)state.CurSubPage;
            }
            if (parameters.ContainsKey("ConfigType"))
            {
                // ConfigType, when present, overrides the subpage chosen above.
                ConfigType = parameters.GetValue<string>("ConfigType");
                if (ConfigType == "Alarms")
                {
                    IsAlarmConfVisible = true;
                    IsMeterConfVisible = false;
                    CurSubPage = SubPage.AlarmsSubPage;
                }
                else
                {
                    IsAlarmConfVisible = false;
                    IsMeterConfVisible = true;
                    CurSubPage = SubPage.ConfigSubPage;
                }
            }

            if (state != null)
            {
                ModuleId = state.ModuleId;
                LocationId = state.LocationId;
                // For example, StreetName "Main St", Building "B", Floor "3" and ZipCode "1000"
                // give "Main St, B 3" with "1000" on a new line.
                var build = new StringBuilder();
                build.Append(state.StreetName);
                if (!string.IsNullOrEmpty(state.Building))
                {
                    build.Append(", " + state.Building);
                }
                if (!string.IsNullOrEmpty(state.Floor))
                {
                    build.Append(" " + state.Floor);
                }
                if (!string.IsNullOrEmpty(state.ZipCode))
                {
                    build.AppendLine();
                    build.Append(state.ZipCode);
                }

                Address = build.ToString();
            } 
            else
            {
                // Keeps a state object so Maps always has one to update.
                state = new LocationsConfigLocal { CurSubPage = (int)CurSubPage };
            }
            // Check if a ModuleId Was Sent in the Navigation Parameters - Will Override the Module Id
            if (parameters.ContainsKey("Value"))
            {
                // A "Value" parameter replaces any ModuleId taken from state.
                ModuleId = parameters.GetValue<string>("Value");
            }
            // Loaded only after LocationId and ModuleId have their final values.
            alarmsList = await ConfigModel.Alarms_GetConfig(LocationId);
            ObsAlarms = new ObservableCollection<AlarmsConfigView>(alarmsList);
            deviceView = await ConfigModel.Devices_GetConfig(LocationId, ModuleId);
            Model = deviceView.Model;
            // Sets Value instead of replacing the object, so the registered validations stay
            // attached.
            LocalCommFreqSelectIx.Value = deviceView.CommFreqIndex;
            LocalReadFreqSelectIx.Value = deviceView.ReadFreqIndex;
            LastChangeMod = deviceView.DateChanged;
            UserChangeMod = deviceView.UserNameChanged;
            CommTime = deviceView.CommTime;
            ImageStatus = deviceView.Pending ? "state_verifying" : "state_complete";
            IsBusy = false;
        }

        /// <summary>
        /// Forces GoBack() to run on HW BackButton Pressed
        /// </summary>
        private void BackButtonPressed(bool flag)
        {
            // The event reaches every subscriber. This page reacts only when it is the active one.
            if (flag && NavigationService.IsActive("Configurations"))
            {
                GoBack();
            }
        }

        /// <summary>
        /// Return to previous Page
        /// </summary>
        private async void GoBack()
        {
            // Needs deviceView, so it only works once Initialize has finished.
            bool changed = deviceView.CommFreqIndex != LocalCommFreqSelectIx.Value;
            changed |= deviceView.ReadFreqIndex != LocalReadFreqSelectIx.Value;
            changed |= deviceView.CommTime != CommTime;
            // Any alarm edited and accepted in the dialog counts as a change.
            foreach (var al in ObsAlarms)
            {
                changed |= al.Changed;
            }
            if (changed)
            {
                var result = await DialogService.DisplayAlertAsync(AppResources.dlgTitleAtention, AppResources.msgCancel, AppResources.dlgOptionYes, AppResources.dlgOptionNo);
                // "No" keeps the user on the page with edits intact.
                if (!result)
                {
                    return;
                }
            }
            IsBusy = true;
            // Clears the saved state so a later visit does not restore it.
            DataService.Locations_DeleteState();
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackRootAsync();
            IsBusy = false;
        }

        private void SelectAlarmConf()
        {
            CurSubPage = SubPage.AlarmsSubPage;
        }

        private void SelectMeterConf()
        {
            CurSubPage = SubPage.ConfigSubPage;
        }

        private void SelectAlarm(AlarmsConfigView paramData)
        {
            // Short date in the current culture.
            LastChange = paramData.LastChangedDate.ToString("d");
            UserChange = paramData.UserNameChanged;
            AlarmeType = paramData.AlarmName;
            AlarmTypeId = paramData.AlarmType;
            IsAlarmActive = paramData.Active;
            IsAlarmPriority = paramData.Priority;
            IsAlarmRepeated = paramData.Repeated;
            // Opens the edit dialog. AcceptChanges or CancelChanges closes it.
            IsConfVisible = true;
        }

        /// <summary>
        /// Display Service or Current Location on Maps App
        /// </summary>
        private async void Maps()
        {
            // State is saved first because the Initialize call after returning from maps rebuilds
            // the page from it.
            IsBusy = true;

            // if no state but the local still exists (control if State empty in DB)

            if (state == null && local != null) state = MapClasses.Mapper.Map<LocationsDevice, LocationsConfigLocal>(local);

            // if state still empty...
            if (state == null) state = new LocationsConfigLocal();

            // Current Values
            state.CurSubPage = (int)CurSubPage;
            state.ModuleId = ModuleId;
            state.LocationId = LocationId;
            // Stores the current subpage and ids so they survive the trip to maps.
            DataService.Locations_SaveState(state);
            // Needed only if local is still null
            if (local == null) local = MapClasses.Mapper.Map<LocationsConfigLocal, LocationsDevice>(state);

            var service = new ShowLocation();
            // local is non-null here: it is mapped from state when missing.
            await service.ShowMapAsync(NavigationService, ShowErrorAlert, local);
            IsBusy = false;
        }

        private void ShowConfigSubpage()
        {
            IsMeterConfVisible = true;
            IsAlarmConfVisible = false;
            ConfType = AppResources.lblReport;
            ButtonConfigTextColor = "White";
            ButtonConfigBackgroundColor = "#3897F0";
            ButtonAlarmTextColor = "DarkGray";
            ButtonAlarmBackgroundColor = "Transparent";
        }

        private void ShowAlarmsSubpage()
        {
            IsMeterConfVisible = false;
            IsAlarmConfVisible = true;
            ConfType = AppResources.lblAlarmsConf;
            ButtonAlarmTextColor = "White";
            ButtonAlarmBackgroundColor = "#3897F0";
            ButtonConfigTextColor = "DarkGray";
            ButtonConfigBackgroundColor = "Transparent";
        }

        /// <summary>
        /// Configuration subpages
        /// </summary>
        public enum SubPage
        {
            /// <summary>
            /// Stored as int in the saved state. Numbering starts at 1, so a default 0 is not a
            /// valid subpage and the setter ignores it.
            /// </summary>
            ConfigSubPage = 1,
            AlarmsSubPage = 2,
        }
    }
}
