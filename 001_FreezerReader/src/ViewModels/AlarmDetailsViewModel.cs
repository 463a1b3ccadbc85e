/*
 * Backs the alarm details screen for one location. On navigation it loads that location's alarms
 * and shows the first one, and the user can then mark alarms processed and edit their notes and
 * meter id. Edits are written into the DisplayAlarms items of ListAlarms and flagged Changed,
 * while AlarmDetails holds a copy of the selected alarm. Save posts only the flagged items to the
 * server and returns to the Alarms page. IsBusy is the shared guard: while it is true, setters
 * still update the alarm items but do not raise ChangesMade or NotesChanged, so loads done by code
 * do not count as user edits. A temperature line chart around the alarm time is fetched in the
 * background and built by CreateTemperatureChart.
 */
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Utils;
using FreezerReader.Validations;
using Microcharts;
using SkiaSharp;
using System.Linq;

namespace FreezerReader.ViewModels
{
    public class AlarmDetailsViewModel : ViewModelBase, IApplicationLifecycleAware
    {
        /// <summary>
        /// Checked by GetLastAlarms and GoBack, which return at once while it is true.
        /// </summary>
        private bool isLoading;
        private bool isReadOnly;
        private bool pageHasErrors;
        /// <summary>
        /// Recomputed by CanSaveCancel. GoBack also reads it to decide whether leaving needs a
        /// confirmation dialog.
        /// </summary>
        private bool isSaveCancelEnable;
        /// <summary>
        /// Set by edits to the processed flag and the meter id. Notes edits use notesChanged
        /// instead, so CancelNotes can clear them alone.
        /// </summary>
        private bool changesMade;
        private bool notesChanged;
        private bool isNotesVisible;
        private bool isGraphVisible;
        private bool isNewInstallPage;
        private bool isAlarmsDetailsPage;
        private int locationId;
        private string localAlarmNotes;
        private bool isProcessed;
        /// <summary>
        /// The ListAlarms item on display. LocalAlarmNotes and IsProcessed write through to it, so
        /// it must be set before either setter receives a new value.
        /// </summary>
        private DataTypes.DisplayAlarms selectedAlarm;
        private ObservableCollection<DataTypes.DisplayAlarms> listAlarms;
        private Chart temperatureChart;
        private Chart temperaturePoint;

        public bool IsLoading
        {
            get { return isLoading; }
            set
            {
                SetProperty(ref isLoading, value);
            }
        }
        public bool IsReadOnly
        {
            get { return isReadOnly; }
            set
            {
                SetProperty(ref isReadOnly, value);
            }
        }
        public bool PageHasErrors
        {
            get { return pageHasErrors; }
            set
            {
                SetProperty(ref pageHasErrors, value);
            }
        }
        public bool IsSaveCancelEnable
        {
            get { return isSaveCancelEnable; }
            set
            {
                SetProperty(ref isSaveCancelEnable, value);
            }
        }
        public bool ChangesMade
        {
            get { return changesMade; }
            set
            {
                SetProperty(ref changesMade, value);
            }
        }
        public bool NotesChanged
        {
            get { return notesChanged; }
            set
            {
                SetProperty(ref notesChanged, value);
            }
        }
        public bool IsNotesVisible
        {
            get { return isNotesVisible; }
            set
            {
                SetProperty(ref isNotesVisible, value);
            }
        }
        public bool IsGraphVisible
        {
            get { return isGraphVisible; }
            set
            {
                SetProperty(ref isGraphVisible, value);
            }
        }
        public bool IsNewInstallPage
        {
            get { return isNewInstallPage; }
            set
            {
                SetProperty(ref isNewInstallPage, value);
            }
        }
        public bool IsAlarmsDetailsPage
        {
            get { return isAlarmsDetailsPage; }
            set
            {
                SetProperty(ref isAlarmsDetailsPage, value);
            }
        }
        public int LocationId
        {
            get { return locationId; }
            set
            {
                SetProperty(ref locationId, value);
            }
        }
        public string MaxValueTemp
        {
            get { return maxValueTemp; }
            set
            {
                SetProperty(ref maxValueTemp, value);
            }
        }
        public string MinValueTemp
        {
            get { return minValueTemp; }
            set
            {
                SetProperty(ref minValueTemp, value);
            }
        }
        public string MedValueTemp
        {
            get { return medValueTemp; }
            set
            {
                SetProperty(ref medValueTemp, value);
            }
        }
        public string StartDate
        {
            get { return startDate; }
            set
            {
                SetProperty(ref startDate, value);
            }
        }
        public string CenterDate
        {
            get { return centerDate; }
            set
            {
                SetProperty(ref centerDate, value);
            }
        }
        public string EndDate
        {
            get { return endDate; }
            set
            {
                SetProperty(ref endDate, value);
            }
        }
        public string LocalAlarmNotes
        {
            get { return localAlarmNotes; }
            set
            {
                if (value != localAlarmNotes)
                {
                    SetProperty(ref localAlarmNotes, value);
                    // Writing to the list item and flagging it Changed is what makes Save include
                    // this alarm.
                    SelectedAlarm.Notes = value;
                    SelectedAlarm.Changed = true;
                    // Replacing the collection with a copy raises a ListAlarms change, so bound
                    // views redraw the row with the edited note.
                    ListAlarms =  new  ObservableCollection<DataTypes.DisplayAlarms>(ListAlarms);
                    // Compared against AlarmDetails.Notes, so typing back the stored text does not
                    // set NotesChanged, though it does not clear an earlier true either.
                    if (!IsBusy && value != AlarmDetails.Notes)
                    {
                        NotesChanged = true;
                        UpdateButtons();
                    }
                }
            }
        }
        public bool IsProcessed
        {
            get { return isProcessed; }
            set
            {
                if (value != isProcessed)
                {
                    SetProperty(ref isProcessed, value);
                    // A processed alarm gets the DarkOrange state and the GREEN list colour. An
                    // unprocessed one gets LightGray and RED.
                    StateColor = value ? Color.DarkOrange : Color.LightGray;
                    SelectedAlarm.Processed = value;
                    SelectedAlarm.Changed = true;
                    SelectedAlarm.AlarmColor = value ? "GREEN" : "RED";
                    ListAlarms = new ObservableCollection<DataTypes.DisplayAlarms>(ListAlarms);
                    if (!IsBusy)
                    {
                        ChangesMade = true;
                        if (value)
                        {
                            // Only marking as processed hides validation errors. Unmarking leaves
                            // ShowErrors as it was.
                            ValidationService.ShowErrors = false;
                        }
                        UpdateButtons();
                    }
                }
            }
        }
        public DataTypes.DisplayAlarms SelectedAlarm
        {
            get { return selectedAlarm; }
            set
            {
                // Reference comparison, so reassigning the same item does nothing.
                if (value == selectedAlarm)
                {
                    return;
                }
                selectedAlarm = value;
                RaisePropertyChanged("Text");
            }
        }
        public ObservableCollection<DataTypes.DisplayAlarms> ListAlarms
        {
            get { return listAlarms; }
            set
            {
                SetProperty(ref listAlarms, value);
            }
        }
        public ValidatableObject<string> LocalMeterId
        {
            get { return localMeterId; }
            set
            {
                SetProperty(ref localMeterId, value);
            }
        }
        public ValidatableObject<int> LocalModelSelectIx
        {
            get { return localModelSelectIx; }
            set
            {
                SetProperty(ref localModelSelectIx, value);
            }
        }
        public AlarmsLocal AlarmDetails
        {
            get { return alarmDetails; }
            set
            {
                SetProperty(ref alarmDetails, value);
                if (alarmDetails == value)
                    return;

                alarmDetails = value;
                RaisePropertyChanged("AlarmDetails");
            }
        }
        public Color StateColor
        {
            get { return stateColor; }
            set
            {
                SetProperty(ref stateColor, value);
            }
        }
        public Chart TemperatureChart
        {
            get { return temperatureChart; }
            set
            {
                SetProperty(ref temperatureChart, value);
            }
        }
        public Chart TemperaturePoint 
        {
            get { return temperaturePoint; }
            set
            {
                SetProperty(ref temperaturePoint, value);
            }
        }

        public DelegateCommand SaveCommand { get; private set; }
        public DelegateCommand ShowNotesCommand { get; private set; }
        public DelegateCommand HideNotesCommand { get; private set; }
        public DelegateCommand CancelNoteCommand { get; private set; }
        public DelegateCommand CancelAllCommand { get; private set; }
        public DelegateCommand BackCommand { get; private set; }
        public DelegateCommand MapsCommand { get; private set; }
        public DelegateCommand DeleteCommand { get; private set; }
        public DelegateCommand SelectAlarmCommand { get; private set; }
        public DelegateCommand AlarmsCommand { get; private set; }

        private readonly IAlarmsModel AlarmsModel;
        private readonly IOrdersModel OrdersModel;
        private readonly IPageValidation ValidationService;
        private readonly SubscriptionToken backSubscriptionToken;
        private string maxValueTemp = string.Empty;
        private string minValueTemp = string.Empty;
        private string medValueTemp = string.Empty;
        private string startDate = string.Empty;
        private string centerDate = string.Empty;
        private string endDate = string.Empty;
        private string originalNotes = string.Empty;
        private ValidatableObject<string> localMeterId = new ValidatableObject<string>(string.Empty);
        private ValidatableObject<int> localModelSelectIx = new ValidatableObject<int>(-1);


        private AlarmsLocal alarmDetails = new AlarmsLocal();

        /// <summary>
        /// LightGray matches the colour the IsProcessed setter uses for an unprocessed alarm.
        /// </summary>
        private Color stateColor = Color.LightGray;

        public AlarmDetailsViewModel(INavigationStack navigationService, IPageDialogService pageDialogService,
        IAlarmsModel alarmsModel,
        IOrdersModel ordersModel,
        IEventAggregator eventAggregator,
        IDataAccess dataAccess,
        IPageValidation pageValidation,
        IServerSynch synchService)
        : base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
        {
            Title = AppResources.tltAlarmDetails;
            AlarmsModel = alarmsModel;
            OrdersModel = ordersModel;
            ValidationService = pageValidation;
            // The validation service reports the page's error state through this callback.
            ValidationService.NotifyPageError = (v) =>
            {
                PageHasErrors = v;
            };
            // The event is published app-wide. The token is kept so Destroy, Save and GoBack can
            // unsubscribe.
            backSubscriptionToken = AggregatorService.
            GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);
            // Save and CancelAll share CanSaveCancel, so one UpdateButtons call re-evaluates both.
            SaveCommand = new DelegateCommand(Save, CanSaveCancel);
            ShowNotesCommand = new DelegateCommand(ShowNotes);
            HideNotesCommand = new DelegateCommand(HideNotes);
            CancelNoteCommand = new DelegateCommand(CancelNotes);
            CancelAllCommand = new DelegateCommand(CancelAll, CanSaveCancel);
            BackCommand = new DelegateCommand(GoBack);
            MapsCommand = new DelegateCommand(Maps);
            SelectAlarmCommand = new DelegateCommand(SelectAlarm);
            AlarmsCommand = new DelegateCommand(GetLastAlarms);
            // Starts true, so GoBack asks for confirmation until CanSaveCancel runs, as
            // GetAlarmDetails does after loading.
            IsSaveCancelEnable = true;
            SetValidatedProperties();
        }

        public override void Initialize(INavigationParameters parameters)
        {
            long? locationId = null;
            string moduleId = null;
            string date = null;

            // All three keys must be present; otherwise nothing is loaded.
            if (parameters.ContainsKey("LocationId") &&
                parameters.ContainsKey("ModuleId") &&
                parameters.ContainsKey("Date"))
            {
                locationId = parameters.GetValue<long?>("LocationId");
                moduleId = parameters.GetValue<string>("ModuleId");
                date = parameters.GetValue<string>("Date");
                // A null LocationId also skips loading.
                if (locationId != null)
                {
                    GetAlarmDetails((long)locationId, moduleId, date);
                }
            }
        }

        public void OnResume()
		{
		}

		public void OnSleep()
		{
		}

		public override void Destroy()
		{
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
			base.Destroy();
		}

        private void SetValidatedProperties()
        {
            ValidationService.AddProperty(localMeterId);
            // A failing value reports errorMeterIdInvalid. ChangedCallback sends every value
            // change to StringValueChanged.
            localMeterId.Validations.Add(new IsEmptyOrValidId<string> { ErrorMessage = AppResources.errorMeterIdInvalid });
            localMeterId.ChangedCallback = StringValueChanged;
        }
        private void StringValueChanged(string value)
        {
            // Values assigned while IsBusy is true are loads done by code, not user edits.
            if (IsBusy)
            {
                return;
            }
            // else prop was modified by user
            ChangesMade = true;
            UpdateButtons();
        }

        private void BackButtonPressed(bool flag)
        {
            // Any page can publish the event, so the IsActive check limits the reaction to this
            // page. A false flag is ignored.
            if (flag && NavigationService.IsActive("AlarmDetails"))
            {
                GoBack();
            }
        }
		private async void GetLastAlarms()
		{
			if (IsLoading)
			{
				return;
			}
			// The refresh icon shows Ongoing during the reload and goes back to Available
			// afterwards, even when nothing was loaded.
			SetRefreshIcon(CommStatusOption.Ongoing);

			// Reloads by the LocationId of the alarm currently shown.
			List<AlarmsLocal> localListAlarm = await AlarmsModel.GetAlarmsByLocationAsync(AlarmDetails.LocationId, false);
			if (localListAlarm != null)
			{
				// The list is rebuilt from the model, so Changed flags and edits on the old items
				// are dropped.
				ListAlarms = new ObservableCollection<DataTypes.DisplayAlarms>(AlarmsModel.GetDisplayListAlarms(localListAlarm));
				SelectedAlarm = ListAlarms[0];
				SelectAlarm();
				IsProcessed = AlarmDetails.Processed;
				// No moduleId is passed, so the meter id comes from AlarmDetails.
				SetLocalValues();
			}
			SetRefreshIcon(CommStatusOption.Available);
		}
        private async void Save()
        {
            // IsBusy stays true until navigation finishes, so setters fired meanwhile do not flag
            // changes.
            IsBusy = true;
            var listModifiedAlarms = new List<DataTypes.AlarmsInfo>();
            // Items are flagged by the IsProcessed and LocalAlarmNotes setters. If none are
            // flagged, an empty array is still posted.
            foreach (var alarm in listAlarms)
            {
                if(alarm.Changed)
                {
                    // The alarm type is narrowed to byte, and the date is sent day first in
                    // 24-hour time with milliseconds. Empty notes are sent as null.
                    var alarmItem = new DataTypes.AlarmsInfo()
                    {
                        location_id = alarm.LocationId,
                        type_id = (byte)(alarm.AlarmType),
                        processed = alarm.Processed,
                        module_id = alarm.ModuleId,
                        date_time = alarm.Date.ToString("dd-MM-yyyy HH:mm:ss.fff"),
                        notes = (alarm.Notes != "" ? alarm.Notes : null)
                    };
                    listModifiedAlarms.Add(alarmItem);
                }

            }
            var request = new DataTypes.AlarmsConfig
            {
                alarms = listModifiedAlarms.ToArray()
            };
            var response = await ExecRestRequest.ExecAsync<DataTypes.DefaultResponse>(() =>
                    RestRequests.PostPut<DataTypes.DefaultResponse, DataTypes.AlarmsConfig>(
                        DataTypes.RestCommands.AlarmsInfoConfig,
                        request,
                        PersistentData.GetToken()), true, false);
            var service = new Prism.Services.DependencyService();
            // OK shows the saved message and a null response shows the no-communications message.
            // Any other result code shows nothing, and in every case the page still navigates to
            // Alarms.
            if (response != null && response.result == DataTypes.ErrorCode.E_OK)
            {
                service.Get<IFlashMessages>().LongAlert(AppResources.flashAlarmsSaved);
            }
            else if (response == null)
            {
                service.Get<IFlashMessages>().LongAlert(AppResources.flashNoComunications);
            }
            // unsubscribe before destroy view
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            // App.CurrentPage is updated before navigating so it names the page being opened.
            App.CurrentPage = "Alarms";
            await NavigationService.NavigateToAsync("/Alarms", null);
            IsBusy = false;
        }

        private bool CanSaveCancel()
        {
            // Also stores the result in IsSaveCancelEnable for GoBack. A negative LocationId keeps
            // Save and Cancel enabled regardless of edits. A null AlarmDetails makes that term
            // false.
            IsSaveCancelEnable = ChangesMade || NotesChanged || AlarmDetails?.LocationId < 0;
            return IsSaveCancelEnable;
        }
        private async void GoBack()
        {
            if (IsLoading)
            {
                return;
            }
            // When unsaved state is possible, the user must confirm leaving. Answering no keeps
            // them on the page.
            if (IsSaveCancelEnable)
            {
                var action = await DialogService.DisplayAlertAsync(
                    AppResources.dlgTitleAtention,
                    AppResources.msgCancel,
                    AppResources.dlgOptionYes,
                    AppResources.dlgOptionNo);
                if (!action)
                {
                    return;
                }
            }
            IsBusy = true;
            // unsubscribe before destroy view
            ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
            await NavigationService.NavigateBackRootAsync();
            IsBusy = false;
        }

		private async void GetTemperatureAsync(string date)
		{
			try
			{
				// Neither a null result nor an exception touches TemperatureChart, so the previous
				// chart stays on screen.
				var listTemperature = await OrdersModel.GetLastReadingsByTime(AlarmDetails?.LocationId, 1, date);
                
				if (listTemperature != null)
				{
					TemperatureChart = CreateTemperatureChart(listTemperature);
				}
			}
			catch (Exception)
			{ }
		}
        public Chart CreateTemperatureChart(List<LastReading> listTemperature)
        {
			// Sentinels that the first reading replaces. With fewer than two readings they stay as
			// they are and become the chart bounds, with no entries drawn.
			var minTemp = 100f;
			var maxTemp = -100f;
            var entries = new List<Entry>();

            // Reverse mutates the caller's list in place. The interval math below uses the
            // reversed order.
            listTemperature.Reverse();
            if (listTemperature.Count > 1)
			{
				// Example: six readings ten minutes apart from 10:00 to 10:50 give timeInterval
				// 10, spanMinutes 50 + 10 = 60 and minutesPerReading 60 / 6 = 10.
				var timeInterval = (listTemperature[1].date - listTemperature[0].date).TotalMinutes;
				var spanMinutes = (((listTemperature[listTemperature.Count - 1].date - listTemperature[0].date).TotalMinutes) + timeInterval);
                // Entries plot the value from SimpleMovingAverage with window 12, not the raw
                // reading. Min and max below use raw readings, so the axis covers the raw
                // extremes.
                var sma = new SimpleMovingAverage(12);
                var counter = 0;
				var minutesPerReading = spanMinutes / listTemperature.Count;

				foreach (var temp in listTemperature)
				{
                    counter++;
                    sma.AddData((double)temp.value);

					var entry = new Entry((float)sma.getMean(counter))
					{
                        Color = sma.getMean(counter) > 0 ? SKColor.Parse("#FFA0A0") : SKColor.Parse("#A0A0FF"),
						Label = temp.date.ToString("HH:mm")
					};
					// Readings closer to the alarm time than one reading period get the full red
					// or blue colour. With an alarm at 10:23 and a 10-minute period, both 10:20 (3
					// min) and 10:30 (7 min) are highlighted.
					if (Math.Abs((AlarmDetails.Date - temp.date).TotalMinutes) < minutesPerReading)
					{
						entry.Color = sma.getMean(counter) > 0 ? SKColor.Parse("#FF0000") : SKColor.Parse("#0000FF");
					}
					entries.Add(entry);
                    if ((float)temp.value > maxTemp)
					{
						maxTemp = (float)temp.value;
					}
                    if ((float)temp.value < minTemp)
					{
						minTemp = (float)temp.value;
					}
				}

				StartDate = entries[0].Label;
				// For six entries this is index 3, the fourth label.
				CenterDate = entries[entries.Count / 2].Label;
                // The end label is one interval past the last reading, so it marks the end of that
                // reading's period.
                EndDate = listTemperature[listTemperature.Count - 1].date.AddMinutes(timeInterval).ToString("HH:mm");
                // A span ending at midnight reads as end of day. For example, a last reading at
                // 23:50 plus 10 minutes gives 00:00, which is shown as 24:00.
                EndDate = EndDate == "00:00" ? "24:00" : EndDate;

                // Widens the axis to multiples of 5 using integer truncation toward zero. Example:
                // max -17.3 gives -17 / 5 = -3, then -15 + 5 = -10; min -22.8 gives -22 / 5 = -4,
                // then -20 - 5 = -25.
                maxTemp = ((int)maxTemp) / 5 * 5 + 5;
                minTemp = ((int)minTemp) / 5 * 5 - 5;
                MaxValueTemp = (maxTemp).ToString("0.0") + "º";
				MinValueTemp = (minTemp).ToString("0.0") + "º";
				// The midpoint label, -17.5º for bounds -10 and -25.
				MedValueTemp = ((((maxTemp - minTemp) / 2.0f) + minTemp).ToString("0.0") + "º");
			}
            // LabelTextSize 0 hides the chart's own labels. Axis text comes from the date and
            // temperature string properties instead.
            return new LineChart
            {
                Entries = entries,
				MinValue = minTemp,
				MaxValue = maxTemp,
                LabelTextSize = 0,
                BackgroundColor = SKColor.Parse("#FAFAFA"),
                LineMode = LineMode.Straight,
				PointMode = PointMode.None,
				LineSize = 18,
				LineAreaAlpha = 30,
				PointAreaAlpha = 30
            };
		}
        private void ShowNotes()
        {
            IsNotesVisible = true;
            IsGraphVisible = false;
            IsAlarmsDetailsPage = false;

            // "..." is treated as a placeholder for no notes. The snapshot in originalNotes is
            // what CancelNotes restores.
            originalNotes = LocalAlarmNotes = SelectedAlarm.Notes != "..." ? SelectedAlarm.Notes : "";
        }
        private void HideNotes()
        {
            IsNotesVisible = false;
            IsGraphVisible = true;
            IsAlarmsDetailsPage = true;
            // Rebuilding the collection redraws rows whose notes were edited while the list was
            // hidden.
            ListAlarms = new ObservableCollection<DataTypes.DisplayAlarms>(ListAlarms);
        }
        private void CancelNotes()
        {
            // This assignment can set NotesChanged through the setter, so the reset must come
            // after it.
            LocalAlarmNotes = originalNotes;
            NotesChanged = false;
            UpdateButtons();
        }
        private void CancelAll()
        {
            // IsBusy keeps the setters below from flagging the restored values as edits.
            IsBusy = true;
            var currentAlarm = DataService.Alarms_Get(AlarmDetails.LocationId);
            // Reverts only when the local database's first record matches this location; otherwise
            // nothing changes.
            if (currentAlarm.FirstOrDefault()?.LocationId == AlarmDetails.LocationId)
            {
                // A negative location gets a blank module id and notes instead of stored values.
                if (AlarmDetails.LocationId < 0)
                {
                    AlarmDetails.ModuleId = string.Empty;
					AlarmDetails.Notes = string.Empty;
                }
                else
                {
                    AlarmDetails.ModuleId = !string.IsNullOrEmpty(currentAlarm[0].ModuleId) ? currentAlarm[0].ModuleId.Trim() : string.Empty;
					AlarmDetails.Notes = currentAlarm[0].Notes ?? string.Empty;
                }
				NotesChanged = false;
                ChangesMade = false;
                IsProcessed = currentAlarm[0].Processed;
                // Pushes the restored AlarmDetails into the meter id and notes edit fields.
                SetLocalValues();
                // After a cancel, only a negative location keeps Save and Cancel enabled.
                IsSaveCancelEnable = AlarmDetails?.LocationId < 0;
                UpdateButtons();
            }
            IsBusy = false;
        }
        private async void Maps()
        {
            IsBusy = true;
            // Copies the current edits into AlarmDetails so they are kept while the map page is
            // open.
            SaveLocalStatus();
            var showLocation = new ShowLocation();
            await showLocation.ShowMapAsync(NavigationService, (s) => ShowErrorAlert(s), (int)AlarmDetails.LocationId);
            IsBusy = false;
        }

		private void SaveLocalStatus()
		{
			AlarmDetails.ModuleId = LocalMeterId.Value;
			AlarmDetails.Notes = LocalAlarmNotes;
			AlarmDetails.Processed = IsProcessed;
		}

		private async void GetAlarmDetails (long locationId, string moduleId, string date)
		{
			// IsBusy spans the whole load, so the setters and the meter id callback do not mark
			// edits.
			IsBusy = true;
            IsGraphVisible = true;
			List<AlarmsLocal> localListAlarm = await AlarmsModel.GetAlarmsByLocationAsync(locationId, false);
			if (localListAlarm != null)
			{
			    ListAlarms = new ObservableCollection<DataTypes.DisplayAlarms>(AlarmsModel.GetDisplayListAlarms(localListAlarm));
                SelectedAlarm = ListAlarms[0];
                SelectAlarm();
				IsProcessed = AlarmDetails.Processed;
				SetLocalValues(moduleId);
				// SelectAlarm has already started a fetch for the selected alarm's date. Both
				// fetches run unawaited, so TemperatureChart ends up with whichever finishes last.
				GetTemperatureAsync(date);
                // Copies the navigation module id, now in LocalMeterId, into AlarmDetails.
                SaveLocalStatus();
				CanSaveCancel();
			}
            UpdateButtons();
            IsBusy = false;
		}
    

    private void SetLocalValues(string moduleId = null)
        {
            // A module id passed in through navigation takes priority over the one stored on
            // AlarmDetails. Either is trimmed.
            if (!string.IsNullOrEmpty(moduleId))
            {
                LocalMeterId.Value = moduleId.Trim();
            }
            else
            {
                LocalMeterId.Value = AlarmDetails.ModuleId == null ? string.Empty : AlarmDetails.ModuleId.Trim();
            }

            LocalAlarmNotes = AlarmDetails?.Notes ?? string.Empty;
        }

        private void UpdateButtons()
        {
            // Makes bound controls query CanSaveCancel again, which also refreshes
            // IsSaveCancelEnable.
            SaveCommand.RaiseCanExecuteChanged();
            CancelAllCommand.RaiseCanExecuteChanged();
        }
        private void SelectAlarm()
        {
            // Restoring the previous value lets a caller such as GetAlarmDetails keep IsBusy true
            // after this returns.
            bool wasBusy = IsBusy;
			IsBusy = true;
			var alarmDetails = new AlarmsLocal()
			{
				LocationId = SelectedAlarm.LocationId,
				ModuleId = SelectedAlarm.ModuleId,
                Manager = SelectedAlarm.Manager,
				Processed = SelectedAlarm.Processed,
				Date = SelectedAlarm.Date,
				Notes = selectedAlarm.Notes != "..." ? selectedAlarm.Notes : ""
			};
			// Alarm types not listed here leave Description unset.
			switch ((DataTypes.AlarmsType)SelectedAlarm.AlarmType)
			{
				case DataTypes.AlarmsType.MOTION_DETECTED:
					alarmDetails.Description = AppResources.lblMotion;
                    break;
                case DataTypes.AlarmsType.THRESHOLD_LIMIT_DETECTED:
					alarmDetails.Description = AppResources.lblThreshold;
					break;
                case DataTypes.AlarmsType.POWER_FAIL_DETECTED:
                    alarmDetails.Description = AppResources.lblPowerFail;
                    break;
                case DataTypes.AlarmsType.POWER_FAIL_CLEARED:
                    alarmDetails.Description = AppResources.lblPowerFailCleared;
                    break;
            }
			AlarmDetails = alarmDetails;
			IsProcessed = alarmDetails.Processed;
            // Sets the snapshot that CancelNotes restores.
            originalNotes = LocalAlarmNotes = alarmDetails.Notes;
            // This date format has no milliseconds. The fetch is not awaited, so the chart can
            // arrive after IsBusy is restored.
            GetTemperatureAsync(SelectedAlarm.Date.ToString("dd-MM-yyyy HH:mm:ss"));
            RaisePropertyChanged("AlarmDetails");
			IsBusy = wasBusy;
        }        
	}
}
