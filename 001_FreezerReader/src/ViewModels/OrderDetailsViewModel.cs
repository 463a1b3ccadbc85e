/*
 * Backs the order-details page. It loads one order, copies its editable fields into local
 * validated values, and shows either the last reading or a temperature chart. It writes the edits
 * back when the user saves, cancels or leaves. Initialize passes the order id to GetOrderDetails,
 * which restores a saved CurrentState snapshot or loads the order fresh, then calls SetLocalValues
 * and the reading or temperature fetch. Before opening the scanner, photos or maps page,
 * SaveLocalStatus stores a snapshot so the next GetOrderDetails can rebuild the page from it.
 * ChangesMade, NotesChanged and each photo's Saved flag feed CanSaveCancel, and UpdateButtons
 * re-queries the commands after those flags change. Save maps the order to OrdersInfo, saves and
 * syncs it, then navigates to "Achievement"; GoBack asks first when there are pending edits.
 */
using AutoMapper;
using FreezerReader.ExtensionMethods;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Validations;
using static FreezerReader.DataTypes;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Communications;
using FreezerReader.LocalDb;
using FreezerReader.Utils;
using FreezerReader.Views;
using Microcharts;
using Plugin.Media.Abstractions;
using Prism.AppModel;
using Prism.Commands;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Linq;


namespace FreezerReader.ViewModels
{
  public class OrderDetailsViewModel : ViewModelBase, IApplicationLifecycleAware
  {
    /// <summary>
    /// Reading type sent to GetLastReading for install orders; LAST_READING is sent for every other
    /// order type.
    /// </summary>
    private const int LAST_INSTALL = 3;
    private const int LAST_READING = 4;

    public List<Entry> TempList = new List<Entry>();

    private readonly IOrdersModel OrdersModel;
    private readonly IPageValidation ValidationService;
    /// <summary>
    /// Token from the constructor's back-button subscription. ServiceUnsubscribe releases it before
    /// each navigation away from this page and in Destroy.
    /// </summary>
    private readonly SubscriptionToken backSubscriptionToken;

    private Chart _temperatureChart;
    private Chart _radialChart;

    public string MaxValueTemp { get => maxValueTemp; set => SetProperty(ref maxValueTemp, value); }
    public string MedValueTemp { get => medValueTemp; set => SetProperty(ref medValueTemp, value); }
    public string MinValueTemp { get => minValueTemp; set => SetProperty(ref minValueTemp, value); }
    public string ReadingStr { get => readingStr; set => SetProperty(ref readingStr, value); }
    public string ReadingDot { get => readingDot; set => SetProperty(ref readingDot, value); }
    public string Signal { get => signal; set => SetProperty(ref signal, value); }
    public string SensorType { get => sensorType; set => SetProperty(ref sensorType, value); }
    
    public string StartDate { get => _startDate; set => SetProperty(ref _startDate, value); }
    public string CenterDate { get => _centerDate; set => SetProperty(ref _centerDate, value); }
    public string EndDate { get => _endDate; set => SetProperty(ref _endDate, value); }
    public Chart TemperatureChart { get => _temperatureChart; set => SetProperty(ref _temperatureChart, value); }
    public Chart RadialChart { get => _radialChart; set => SetProperty(ref _radialChart, value); }

    public DelegateCommand SaveCommand { get; private set; }
    public DelegateCommand ShowNotesCommand { get; private set; }
    public DelegateCommand HideNotesCommand { get; private set; }
    public DelegateCommand CancelNoteCommand { get; private set; }
    public DelegateCommand CancelAllCommand { get; private set; }
    public DelegateCommand BackCommand { get; private set; }
    public DelegateCommand MapsCommand { get; private set; }
    public DelegateCommand PhotoCommand { get; private set; }
    public DelegateCommand ShowPhotosCommand { get; private set; }
    public DelegateCommand<string> ScanCommand { get; private set; }
    public DelegateCommand LoadPotosCommand { get; private set; }
    public DelegateCommand ConfigCommand { get; private set; }
    public DelegateCommand ReadingCommand { get; private set; }
    public DelegateCommand DeleteCommand { get; private set; }

    public string maxValueTemp = string.Empty;
    public string medValueTemp = string.Empty;
    public string minValueTemp = string.Empty;
    public string readingStr = string.Empty;
    public string readingDot = string.Empty;
    public string signal = string.Empty;
    public string sensorType = string.Empty;
    private string _startDate = string.Empty;
    private string _centerDate = string.Empty;
    private string _endDate = string.Empty;
    /// <summary>
    /// Notes as they were when the order was first loaded. CancelNotes restores them, and a
    /// restored snapshot compares the current notes with them to set NotesChanged.
    /// </summary>
    private string originalNotes = string.Empty;
    /// <summary>
    /// Working photo list. Saved == false marks a photo taken here that is not yet persisted;
    /// GoBack deletes those and CanSaveCancel counts them. Photos is rebuilt from this list after
    /// each change.
    /// </summary>
    private List<TapImage> photoList = new List<TapImage>();
    
    /// <summary>
    /// Reading scaled to DecimalPlaces decimals, while the order's Reading uses 3. With
    /// DecimalPlaces 2, a stored 12345 becomes 1234 here (see SetLocalValues and SaveLocalStatus).
    /// </summary>
    private ValidatableObject<long?> localReading = new ValidatableObject<long?>(0);
    private ValidatableObject<string> localMeterId = new ValidatableObject<string>(string.Empty);
    /// <summary>
    /// -1 means no model is selected. Save and SaveLocalStatus index ModelsList only when this
    /// value is 0 or more.
    /// </summary>
    private ValidatableObject<int> localModelSelectIx = new ValidatableObject<int>(-1);
    
    private string percentLoading = "0";
    private string percentText = "%";
    /// <summary>
    /// 1 normally and 0.1 when the module is read-only; GetOrderDetails sets it from
    /// IsModuleReadOnly.
    /// </summary>
    private double isEnabledScan = 1;
    private bool isPhotoActive = true;
    private bool isLoadPhotosEnable = true;
    private ObservableCollection<TapImage> photos;
    private string readingTitle = AppResources.lblReading;
    private string imageOrderStatus = "";
    /// <summary>
    /// Starts at 3 and is replaced in SetValidatedProperties by OrdersModel.GetDecimalPlaces(200).
    /// Every reading scale in this class depends on it.
    /// </summary>
    private int decimalPlaces = 3;
    private string meterType = string.Empty;
    private string sensorInfo = string.Empty;
    private string sensorPriority = string.Empty;
    private bool isEnabled = true;

    private bool isLoading;
    private bool isReadOnly;
    private bool isModuleReadOnly;
    private int position;
    private long reading;
    private bool pageHasErrors;
    private bool isShowPhotoEnable;
    private bool isSaveCancelEnable;
    private string readingDate;
    private bool changesMade;
    private bool notesChanged;
    /// <summary>
    /// LightGray normally; the IsSuspended setter switches it to DarkOrange when the order is
    /// suspended.
    /// </summary>
    private Color _stateColor = Color.LightGray;
    private OrdersConfigLocal orderDetails;
    private List<DevicesModelsLocal> modelsList;
    private string address;
    private string factor;
    private bool isSuspended;
    private string localOrderNotes;
    private bool isNotesVisible;
    private bool isGraphVisible;

    /// <summary>
    /// Wires validation, the back-button event and the page commands. Save and CancelAll share
    /// CanSaveCancel as their CanExecute, so both enable and disable together.
    /// </summary>
    public OrderDetailsViewModel(INavigationStack navigationService, IPageDialogService pageDialogService,
      IOrdersModel ordersModel, IEventAggregator eventAggregator, IDataAccess dataAccess, 
      IPageValidation pageValidation, IServerSynch synchService) :
      base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
    {
      Title = AppResources.tltOrderDetails;
      OrdersModel = ordersModel;
      ValidationService = pageValidation;
      // The validation service reports through this callback, and Save aborts while PageHasErrors
      // is true.
      ValidationService.NotifyPageError = (bool v) => { PageHasErrors = v; };
      backSubscriptionToken = AggregatorService.GetEvent<BackButtonPressedEventArgs>().Subscribe(BackButtonPressed);

      Photos = new ObservableCollection<TapImage>(photoList);

      SaveCommand = new DelegateCommand(Save, CanSaveCancel);
      ShowNotesCommand = new DelegateCommand(ShowNotes);
      HideNotesCommand = new DelegateCommand(HideNotes);
      CancelNoteCommand = new DelegateCommand(CancelNotes);
      CancelAllCommand = new DelegateCommand(CancelAll, CanSaveCancel);
      BackCommand = new DelegateCommand(GoBack);
      MapsCommand = new DelegateCommand(Maps);
      // ObservesProperty makes the command raise CanExecuteChanged whenever IsPhotoActive changes.
      PhotoCommand = new DelegateCommand(TakePhoto).ObservesProperty(() => IsPhotoActive);
      ShowPhotosCommand = new DelegateCommand(ShowPhotos).ObservesProperty(() => IsShowPhotoEnable);
      ScanCommand = new DelegateCommand<string>(ScanBarCode);
      LoadPotosCommand = new DelegateCommand(LoadPhotos);
      ConfigCommand = new DelegateCommand(Configurations);
      ReadingCommand = new DelegateCommand(GetLastReading);
      // Enabled until CanSaveCancel recomputes it from the loaded order.
      IsSaveCancelEnable = true;


      // Needs ValidationService and OrdersModel assigned above, because it registers with the
      // first and reads decimal places from the second.
      SetValidatedProperties();
    }

    /// <summary>
    /// Asks for readings for the order's location up to the current UTC time, formatted dd-MM-yyyy
    /// HH:mm:ss. An empty or null result leaves the previous chart in place.
    /// </summary>
    private async Task GetTemperatureAsync()
    {
      var temperature = await OrdersModel.GetLastReadingsByTime(OrderDetails?.LocationId, 1, DateTime.UtcNow.ToString("dd-MM-yyyy HH:mm:ss"));
      if (temperature != null && temperature.Count > 0)
        TemperatureChart = CreateTemperatureChart(temperature);
    }

    /// <summary>
    /// Builds the temperature line chart and, as a side effect, fills the axis labels and
    /// min/mid/max texts. Each point is a 12-sample moving average, coloured light red above zero
    /// and light blue otherwise. The point within one interval of ReadingDate gets a stronger
    /// colour. With fewer than two readings, it returns a chart with no entries and bounds
    /// 100/-100.
    /// </summary>
    public Chart CreateTemperatureChart(List<LastReading> listTemperature)
    {
      float minValue = 100;
      float maxValue = -100;

      List<Entry> templist = new List<Entry>();

      // Reverses the caller's list in place. The code below treats index 0 as the earliest reading
      // and the last index as the latest.
      listTemperature.Reverse();

      if (listTemperature.Count > 1)
      {
        // Span of the series plus one sampling step. For example, 24 hourly readings from 00:00 to
        // 23:00 give 1380 + 60 = 1440 minutes.
        var maxTime = (listTemperature[listTemperature.Count - 1].date - listTemperature[0].date).TotalMinutes + (listTemperature[1].date - listTemperature[0].date).TotalMinutes ;
        var movingAverage = new SimpleMovingAverage(12);
        var count = 0;
        // Average minutes per entry (1440 / 24 = 60 in the example above). It is the tolerance for
        // highlighting the reading closest to ReadingDate.
        var intervalEntries = maxTime / listTemperature.Count;

        foreach (var c in listTemperature)
        {
          count++;

          movingAverage.AddData((double)c.value.Value);
          // The plotted value is the moving average's mean after this sample is added, not the raw
          // reading.
          var entry = new Entry((float)movingAverage.getMean(count))
          {
            Color = movingAverage.getMean(count) > 0? SKColor.Parse("#FFA0A0"):SKColor.Parse("#A0A0FF"),
            Label = c.date.ToString("HH:mm")
          };
          
          // A null ReadingDate converts to DateTime.MinValue, so the difference is huge and no
          // point is highlighted.
          if (Math.Abs ((Convert.ToDateTime(ReadingDate) - c.date).TotalMinutes) < intervalEntries)
          {
            entry.Color = movingAverage.getMean(count) > 0? SKColor.Parse("#FF0000"):SKColor.Parse("#0000FF");
          }



          templist.Add(entry);

          // The bounds track raw readings rather than the smoothed values.
          if ((float)c.value.Value > maxValue)
          {
            maxValue = (float)c.value.Value;
          }
          if ((float)c.value.Value < minValue)
          {
            minValue = (float)c.value.Value;
          }                    
        }
        
        this.StartDate = templist[0].Label;
        // Label of the middle entry, for example index 12 of 24.
        this.CenterDate = templist[templist.Count / 2].Label;
        // The end label is the last time plus one step, so 23:00 + 60 minutes gives 00:00, which
        // is shown as 24:00.
        this.EndDate = listTemperature[listTemperature.Count - 1].date.AddMinutes((listTemperature[1].date - listTemperature[0].date).TotalMinutes).ToString("HH:mm");
        this.EndDate = this.EndDate == "00:00" ? "24:00": this.EndDate;

        // Rounds each bound toward zero to a multiple of 5, then pads it by 5. For example, max
        // 7.3 becomes 10 and min 2.1 becomes -5, so the middle text is (10 - -5) / 2 + -5 = 2.5.
        maxValue = ((int)maxValue/5)*5 + 5;
        minValue = ((int)minValue/5)*5 - 5;

        this.MaxValueTemp = maxValue.ToString("0.0") + "º";
        this.MinValueTemp = minValue.ToString("0.0") + "º";
        this.MedValueTemp = ((maxValue - minValue) / 2 + minValue).ToString("0.0") + "º";
        
      }      

      // Labels are drawn at size 0; the time axis text comes from StartDate, CenterDate and
      // EndDate instead.
      return new LineChart
      {
        Entries = templist,
        MinValue = minValue,
        MaxValue = maxValue,
        LabelTextSize = 0,        
        BackgroundColor = SKColor.Parse("#AAFAFA"),
        LineMode = LineMode.Straight,
        PointMode = PointMode.None,
        LineSize = 18,
        LineAreaAlpha = 30,
        PointAreaAlpha = 30
      };      
    }

    /// <summary>
    /// Registers the meter id with the page validation, adds its id rule and hooks its change
    /// callback. It also reads the decimal places for model id 200, the same model id Save writes
    /// into the sensor config.
    /// </summary>
    private void SetValidatedProperties()
    {
      ValidationService.AddProperty(localMeterId);
      
      localMeterId.Validations.Add(new IsEmptyOrValidId<string>
      {
        ErrorMessage = AppResources.errorMeterIdInvalid
      });

      localMeterId.ChangedCallback = StringValueChanged;
      this.DecimalPlaces = OrdersModel.GetDecimalPlaces(200);
    }

    /// <summary>
    /// Ignored while photos are loading. It shows the refresh icon as ongoing during the fetch.
    /// Read orders refresh the temperature chart; other orders fetch the last install or last
    /// reading from the server.
    /// </summary>
    private async void GetLastReading()
    {
      if (IsLoading) return;
      SetRefreshIcon(CommStatusOption.Ongoing);
      var type_reading = OrderDetails.TypeId == (int)OrdersType.Install ? LAST_INSTALL : LAST_READING;

      if (OrderDetails.TypeId == (int)OrdersType.Read)
        await GetTemperatureAsync();
      else
        await GetLastReadingFromServer(OrderDetails.LocationId, type_reading);
      SetRefreshIcon(CommStatusOption.Available);
    }

    /// <summary>
    /// Fetches the last reading and splits it into a sign, an integer text and a zero-padded
    /// fraction text. A server value is multiplied by 10^DecimalPlaces and truncated. If the server
    /// returns nothing, the optional reading argument is used with the same scaling. For example,
    /// with 3 decimals, -12.345 becomes -12345: Signal "-", ReadingStr "12", ReadingDot "345". A
    /// value of 0.05 gives "0" and "050".
    /// </summary>
    private async Task GetLastReadingFromServer(long? locationId, int typeId, long? reading = null)
    {
      var lastReading = await OrdersModel.GetLastReading(locationId, typeId);
      var integerPart = 0;
      var factorDec = (int)Math.Pow(10, DecimalPlaces);

      if (lastReading != null)
        reading = (long)(lastReading.value * factorDec);
      this.Signal = "";
      if (reading != null)
      {
        // Only the integer part is passed to the radial chart; the fraction appears only in
        // ReadingDot.
        integerPart = (int)reading.Value / factorDec;
        this.ReadingStr = Math.Abs(reading.Value / factorDec).ToString();
        this.ReadingDot = Math.Abs(reading.Value % factorDec).ToString().PadLeft(DecimalPlaces, '0');        

        // A zero reading gets no sign.
        if (reading != 0)
        { 
          this.Signal = reading > 0 ? "+":"-";
        }
      }
      else
        this.ReadingStr = this.ReadingDot = "?";
      
      this.RadialChart = OrdersModel.CreateRadialChart(integerPart, 30, -23 * 10, 1f);

      // Becomes null when the server returned no reading, even if a fallback reading was shown.
      ReadingDate = lastReading?.date.ToString("yyyy-MM-dd HH:mm:ss");
    }

    /// <summary>
    /// Opens configuration only for orders with a positive id and flashes a message otherwise. It
    /// unsubscribes first because the page is left, and passes the order mapped to LocationsDevice.
    /// </summary>
    private async void Configurations()
    {
      if (OrderDetails.OrderId > 0)
      {
        IsBusy = true;
        ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
        var location = MapClasses.Mapper.Map<OrdersConfigLocal, LocationsDevice>(OrderDetails);
        var parameters = new NavigationParameters
        {
          { "Location", location }
        };
        await NavigationService.NavigateToAsync("Configurations", parameters);
        IsBusy = false;
      }
      else
        ShowFlashMessage(AppResources.NoConfigurationOnOrdersCreation, true);
    }

    /// <summary>
    /// Change callback for the meter id. It is ignored while IsBusy, so values set during loading
    /// or CancelAll do not count as user edits.
    /// </summary>
    private void StringValueChanged(string value)
    {
      if (IsBusy) return;
      ChangesMade = true;
      UpdateButtons();
    }

    /// <summary>
    /// Downloads the order's photos while reporting progress. The photos are marked Saved, so
    /// GoBack never deletes them and CanSaveCancel does not count them as pending. After a
    /// successful load the load command is disabled and the carousel moves to the last photo.
    /// </summary>
    private async void LoadPhotos()
    {
      IsBusy = true;
      IsLoading = true;
      IProgress<int> progress = new Progress<int>(ReportProgress);
      var loadedPhotos = await OrdersModel.LoadPhotosAsync(OrderDetails.OrderId, progress);
      IsLoading = false;

      if (loadedPhotos?.Count > 0)
      {
        foreach (var photo in loadedPhotos)
        {
          photo.Saved = true;
          photoList.Add(photo);
        }
        Photos = new ObservableCollection<TapImage>(photoList);
        Position = photoList.Count - 1;
        IsShowPhotoEnable = true;
        IsLoadPhotosEnable = false;
        UpdateButtons();
      }
      else
        ShowFlashMessage(AppResources.flashNoPhotos, true);
      IsBusy = false;
    }

    private void ReportProgress(int percentage)
    {
      // Pads to two characters, so 5 becomes " 5"; 100 stays "100".
      PercentLoading = percentage.ToString().PadLeft(2, ' ');
    }

    /// <summary>
    /// Acts only when the event flag is set and this page is the active one in the navigation
    /// stack.
    /// </summary>
    private void BackButtonPressed(bool flag)
    {
      if (flag && NavigationService.IsActive("OrderDetails"))
        GoBack();
    }

    /// <summary>
    /// Suspended orders skip validation; all others first turn on error display and abort on any
    /// error. For types other than Read, Uninstall and Install, saving is refused when both the
    /// module id and the reading equal the stored order.
    /// </summary>
    private async void Save()
    {
      if (!IsSuspended)
      {
        if (!ValidationService.ShowErrors)
          ValidationService.ShowErrors = true;
        if (PageHasErrors)
          return;
      }

      var savedOrder = DataService.Orders_Get(orderDetails.OrderId) ?? orderDetails; // SaveLocalStatus wrote the typed module into orderDetails
      // The module id is compared with the stored order, but the reading is compared with
      // orderDetails after rescaling to DecimalPlaces. For example, with 2 decimals, stored 12345
      // equals local 1234.
      if (LocalMeterId.Value == savedOrder.ModuleId?.Trim() && LocalReading.Value == (long)((orderDetails.Reading ?? 0) / Math.Pow(10, 3 - DecimalPlaces))
        && orderDetails.TypeId != (int)OrdersType.Read && orderDetails.TypeId != (int)OrdersType.Uninstall && orderDetails.TypeId != (int)OrdersType.Install)
      {
        ShowFlashMessage(AppResources.flashDeviceConfigInvalid, false);
        return;
      }

      IsBusy = true;
      // A suspended order becomes OnHold. Otherwise any status below Pending is raised to Pending,
      // and higher statuses are kept.
      if (IsSuspended)
        orderDetails.StatusId = (short)OrdersStatus.OnHold;
      else if (OrderDetails.StatusId < (int)OrdersStatus.Pending)
        orderDetails.StatusId = (short)OrdersStatus.Pending;

      // After mapping, the module id, notes and UTC update time are overwritten with page values,
      // and the config is rebuilt with exactly one sensor.
      var data = MapClasses.Mapper.Map<OrdersConfigLocal, OrdersInfo>(OrderDetails);
      data.Local.ModuleId = LocalMeterId.Value;
      data.Notes = LocalOrderNotes;
      data.UpdateDate = DateTime.UtcNow;
      data.Local.Config = new SensorsConfig();
      var sensors = new List<SensorsInfo>
      {
        new SensorsInfo
        {
          // Fixed sensor and model ids. The model name comes from the selected ModelsList entry,
          // or is empty when nothing is selected.
          sensor_id = 32,
          module_id = LocalMeterId.Value,
          model_id = 200,
          model = LocalModelSelectIx.Value >= 0 ? ModelsList[LocalModelSelectIx.Value].Model : ""
        }
      };
      data.Local.Config.sensors = sensors.ToArray();
      data.Local.Config.num_sensors = sensors.Count;

      // Empty street or locality fields are filled with the location id as text; an empty country
      // gets the default country resource.
      if (string.IsNullOrEmpty(data.Local.StreetName))
        data.Local.StreetName = data.Local.LocationId.ToString();
      if (string.IsNullOrEmpty(data.Local.Locality))
        data.Local.Locality = data.Local.LocationId.ToString();
      if (string.IsNullOrEmpty(data.Local.Country))
        data.Local.Country = AppResources.defaultCountry;

      // Uninstall orders, and repairs whose module id changed, show a notice with a single
      // continue option before saving.
      if (data.TypeId == (int)OrdersType.Uninstall || (data.TypeId == (int)OrdersType.Repair && localMeterId.Value != savedOrder.ModuleId?.Trim()))
        await DialogService.DisplayAlertAsync(AppResources.dlgTitleAtention, AppResources.msgForcedReading, AppResources.dlgOptionContinue);

      // Errors are shown through ShowErrorAlert. The zero ErrorCode value skips the checks and
      // goes straight to leaving the page. E_OK also leaves, but clears the local photos and
      // change flags only if the sync succeeds. E_TOKEN_INVALID leaves as well; any other error
      // keeps the user on the page.
      var result = await OrdersModel.SaveDetailsAsync(data, photoList, IsSuspended, ShowErrorAlert);
      if (result != default(ErrorCode))
      {
        if (result == ErrorCode.E_OK)
        {
          if (await OrdersModel.SynchWithServer())
          {
            photoList = new List<TapImage>();
            ChangesMade = false;
            NotesChanged = false;
            DataService.Orders_DeleteNew(0, true, true);
          }
        }
        else if (result != ErrorCode.E_TOKEN_INVALID)
        {
          IsBusy = false;
          return;
        }
      }

      // Drops the saved page snapshot so a later visit reloads the order from storage.
      DataService.Orders_DeleteState(OrderDetails.OrderId);
      ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
      var page = "Achievement";
      App.CurrentPage = page;
      await NavigationService.NavigateToAsync("/" + page, null);
      IsBusy = false;
    }

    /// <summary>
    /// Save and cancel are enabled when fields changed, notes changed, an unsaved photo exists, or
    /// the order id is negative. The result is also stored in IsSaveCancelEnable, which GoBack
    /// reads to decide whether to ask.
    /// </summary>
    private bool CanSaveCancel()
    {
      var unsavedPhotos = photoList?.Count(photo => !photo.Saved) > 0;
      // If OrderDetails is null, the lifted comparison yields false.
      IsSaveCancelEnable = ChangesMade || unsavedPhotos || NotesChanged || OrderDetails?.OrderId < 0;
      return IsSaveCancelEnable;
    }

    /// <summary>
    /// Ignored while photos are loading. With pending edits it asks for confirmation, using a
    /// photo-specific message if unsaved photos exist, and returns on "no". On "yes" it deletes
    /// each unsaved photo file and its record. It then clears the saved state and returns to the
    /// root page.
    /// </summary>
    private async void GoBack()
    {
      if (IsLoading) return;

      if (IsSaveCancelEnable)
      {
        var unsavedPhotos = photoList?.Count(photo => !photo.Saved) > 0;
        if (!await DialogService.DisplayAlertAsync(AppResources.dlgTitleAtention,
          unsavedPhotos ? AppResources.msgCancelPhotos : AppResources.msgCancel,
          AppResources.dlgOptionYes, AppResources.dlgOptionNo))
          return;

        if (photoList?.Count > 0)
        {
          foreach (var photo in photoList)
          {
            if (!photo.Saved)
            {
              File.Delete(photo.Name);
              DataService.Photos_Delete(photo.Name);
            }
          }
        }
      }

      IsBusy = true;
      DataService.Orders_DeleteState(OrderDetails.OrderId);
      DataService.Orders_DeleteNew(0, true, true);
      ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
      await NavigationService.NavigateBackRootAsync(null);
      IsBusy = false;
    }

    private void ShowNotes()
    {
      IsNotesVisible = true;
    }

    private void HideNotes()
    {
      IsNotesVisible = false;
    }

    /// <summary>
    /// Saves the current edits as a snapshot first, so GetOrderDetails can restore them when the
    /// photos page returns.
    /// </summary>
    private async void ShowPhotos()
    {
      if (!IsShowPhotoEnable) return;
      IsBusy = true;
      SaveLocalStatus();
      ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
      var parameters = new NavigationParameters
      {
        { "OrderId", OrderDetails.OrderId }
      };
      await NavigationService.NavigateToAsync("InstallPhotos", parameters);
      IsBusy = false;
    }

    /// <summary>
    /// Reverts only the notes; other field edits keep ChangesMade as it was.
    /// </summary>
    private void CancelNotes()
    {
      LocalOrderNotes = originalNotes;
      NotesChanged = false;
      UpdateButtons();
    }

    /// <summary>
    /// Reverts the page to the stored order, and does nothing when no stored order with this id
    /// exists. Orders with a negative id are reset to blank Pending values instead. IsBusy stays
    /// true while SetLocalValues runs, so the callbacks do not mark the reset as an edit.
    /// Afterwards save and cancel stay enabled only for negative-id orders.
    /// </summary>
    private void CancelAll()
    {
      IsBusy = true;
      var savedOrder = DataService.Orders_Get(OrderDetails.OrderId);
      if (savedOrder?.OrderId == OrderDetails.OrderId)
      {
        if (OrderDetails.OrderId < 0)
        {
          OrderDetails.ModuleId = string.Empty;
          OrderDetails.Reading = 0;
          OrderDetails.Notes = string.Empty;
          OrderDetails.StatusId = (short)OrdersStatus.Pending;
          OrderDetails.ModelId = 0;
          OrderDetails.ReadingDate = string.Empty;
        }
        else
        {
          OrderDetails.ModuleId = !string.IsNullOrEmpty(savedOrder.ModuleId) ? savedOrder.ModuleId.Trim() : string.Empty;
          OrderDetails.Reading = savedOrder.Reading;
          OrderDetails.Notes = savedOrder.Notes ?? string.Empty;
          OrderDetails.StatusId = savedOrder.StatusId;
          OrderDetails.ModelId = savedOrder.ModelId;
          OrderDetails.ReadingDate = savedOrder.ReadingDate;
        }
        ChangesMade = false;
        NotesChanged = false;
        SetLocalValues();
        IsSaveCancelEnable = OrderDetails?.OrderId < 0;
        UpdateButtons();
      }
      IsBusy = false;
    }

    /// <summary>
    /// Blocked when the module is read-only. It saves a snapshot and passes the property name;
    /// Initialize later accepts a "Property"/"Value" pair and uses the value as the module id when
    /// the property is "meter".
    /// </summary>
    public async void ScanBarCode(string property)
    {
      if (IsModuleReadOnly) return;
      IsBusy = true;
      SaveLocalStatus();
      ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
      var parameters = new NavigationParameters
      {
        { "Property", property },
        { "OrderId", OrderDetails.OrderId }
      };
      await NavigationService.NavigateToAsync("ScanBarCode", parameters);
      IsBusy = false;
    }

    /// <summary>
    /// Saves a snapshot before showing the map so the page can be rebuilt afterwards.
    /// </summary>
    private async void Maps()
    {
      IsBusy = true;
      SaveLocalStatus();
      var location = new ShowLocation();
      await location.ShowMapAsync(NavigationService, ShowErrorAlert, OrderDetails.OrderId);
      IsBusy = false;
    }

    /// <summary>
    /// The photo button stays disabled while the camera runs. The new photo is added as unsaved,
    /// and the file object is disposed once its path is recorded.
    /// </summary>
    private async void TakePhoto()
    {
      IsPhotoActive = false;
      IsBusy = true;
      var file = await OrdersModel.TakePhotoAsync(ShowErrorAlert);
      if (file != null)
      {
        photoList.Add(new TapImage { Name = file.Path, TapClickEventHandler = null, Saved = false });
        file.Dispose();
        Photos = new ObservableCollection<TapImage>(photoList);
        Position = photoList.Count - 1;
      }
      // At most 3 unsaved photos: after the third, 3 < 3 is false and the button stays off.
      IsPhotoActive = photoList?.Count(photo => !photo.Saved) < 3;
      IsShowPhotoEnable = photoList?.Count > 0;
      UpdateButtons();
      IsBusy = false;
    }

    #region METODOS INICIO / DESTRUCTOR / ONDISPLAYING

    /// <summary>
    /// Loads the order only when "OrderId" is present and non-null. A scanned value is used only
    /// when the property is "meter", and it then overrides the stored module id.
    /// </summary>
    public override void Initialize(INavigationParameters parameters)
    {
      string moduleId = null;

      if (parameters.ContainsKey("Property") && parameters.ContainsKey("Value"))
      {
        var property = parameters.GetValue<string>("Property");
        var value = parameters.GetValue<string>("Value");
        if (property == "meter")
          moduleId = value;
      }
      if (parameters.ContainsKey("OrderId"))
      {
        var orderId = parameters.GetValue<int?>("OrderId");
        if (orderId != null)
        {
          GetOrderDetails(orderId.Value, moduleId);          
        }
      }
    }

    /// <summary>
    /// Rebuilds the page either from a saved CurrentState (returning from scanner, photos or maps)
    /// or from a fresh load. A fresh load tries local storage first, then the server. Everything
    /// runs with IsBusy set, so setters and callbacks do not record edits.
    /// </summary>
    private async void GetOrderDetails(int orderId, string moduleId)
    {
      IsBusy = true;

      var currentState = DataService.Orders_GetState(orderId);
      OrdersConfigLocal order = null;

      if (currentState.OrderDetails == null)
      { // New Order           
        order = DataService.Orders_Get(orderId);
        if (order == null)              
          order = await OrdersModel.GetOrderAsync(orderId);
        NotesChanged = false;
        photoList = new List<TapImage>();
        originalNotes = order?.Notes ?? string.Empty;
        // A scanned module id counts as an edit even on a fresh load.
        ChangesMade = moduleId != null;        
      }
      else
      {
        order = currentState.OrderDetails;
        photoList = currentState.Photos ?? new List<TapImage>();
        originalNotes = currentState.OriginalNotes ?? string.Empty;
        NotesChanged = order.Notes != originalNotes;
        IsSuspended = currentState.IsSuspended;
        ChangesMade = moduleId != null || currentState.WasChanged;
      }

      if (order != null)
      {
        // LocationId must have a value here; LocalId is derived from it by DecryptLocation.
        order.LocalId = order.LocationId.Value.DecryptLocation();
        // An order with neither a reading nor a reading date takes the server's last reading and
        // date.
        if (!order.Reading.HasValue && order.ReadingDate == null)
        {
          var type_reading = order.TypeId == (int)OrdersType.Install ? LAST_INSTALL : LAST_READING;
          await GetLastReadingFromServer(order?.LocationId, type_reading, order?.Reading);
          order.Reading = LocalReading.Value;
          order.ReadingDate = ReadingDate;
        }
        
        // Unsaved photos left in local storage count as pending changes.
        if (DataService.Photos_GetUnsaved(order.OrderId).Any())
          ChangesMade = true;

        // Read and Uninstall orders are fully read-only. The module field is also locked for
        // completed installs.
        IsReadOnly = order.TypeId == (int)OrdersType.Read || order.TypeId == (int)OrdersType.Uninstall;
        IsModuleReadOnly = order.TypeId == (int)OrdersType.Read || order.TypeId == (int)OrdersType.Uninstall || (order.TypeId == (int)OrdersType.Install && order.StatusId == (int)OrdersStatus.Completed);
        IsEnabledScan = IsModuleReadOnly ? 0.1 : 1;
        IsGraphVisible = false;        

        // Chooses the icon and help label by order type. Only Read orders show the temperature
        // graph.
        switch ((OrdersType)order.TypeId)
        {
          case OrdersType.Install:
            order.OrderTypeImage = "details_installer";
            order.OrderType = AppResources.lblHelpPendingInstallation;
            break;
          case OrdersType.Read:
            IsGraphVisible = true;
            order.OrderTypeImage = "details_counter";
            order.OrderType = AppResources.lblHelpPendingReading;
            break;
          case OrdersType.Repair:
            order.OrderTypeImage = "details_support";
            order.OrderType = AppResources.lblHelpPendingRepair;
            break;
          case OrdersType.Uninstall:
            order.OrderTypeImage = "details_delete";
            order.OrderType = AppResources.lblHelpPendingUninstall;
            break;
          default:
            order.OrderTypeImage = string.Empty;
            order.OrderType = string.Empty;
            break;
        }

        // The OrderDetails setter also picks the status image and builds Address.
        OrderDetails = order;
        SetLocalValues(moduleId);
        // GetLastReading is async void and not awaited, so the rest of this method continues
        // before it finishes.
        if(OrderDetails.TypeId == (int)OrdersType.Read)
          await GetTemperatureAsync();
        else
          GetLastReading();

        // The snapshot's suspended flag overrides the value SetLocalValues derived from StatusId.
        IsSuspended = currentState.IsSuspended;
        // Stores a snapshot immediately, so it exists even before the user edits anything.
        SaveLocalStatus();

        // Replaces the list restored from the snapshot with the photos stored for this order.
        photoList = DataService.Photos_Get(orderId);
        if (photoList != null)
        {
          Photos = new ObservableCollection<TapImage>(photoList);
        }
        IsPhotoActive = (photoList?.Count(p => !p.Saved) ?? 0) < 3;
        // Loading photos is offered only when none are stored as saved yet and the location id is
        // positive.
        IsLoadPhotosEnable = (photoList?.Count(p => p.Saved) ?? 0) == 0 && OrderDetails?.LocationId > 0;
        IsShowPhotoEnable = photoList?.Count > 0;
        CanSaveCancel();
      }

      UpdateButtons();    
      IsBusy = false;
    }

    /// <summary>
    /// A non-empty scanned module id wins over the stored one; either is trimmed. IsEnabled stays
    /// true only while the status is at or below Pending.
    /// </summary>
    private void SetLocalValues(string moduleId = null)
    {
      if (!string.IsNullOrEmpty(moduleId))
        LocalMeterId.Value = moduleId.Trim();
      else
        LocalMeterId.Value = OrderDetails.ModuleId == null ? string.Empty : OrderDetails.ModuleId.Trim();
      // Converts from 3 stored decimals to DecimalPlaces. For example, with 2 decimals, 12345
      // becomes 1234; a null reading becomes 0.
      LocalReading.Value = (long)((OrderDetails?.Reading ?? 0) / Math.Pow(10, 3 - DecimalPlaces));
      LocalOrderNotes = OrderDetails.Notes ?? string.Empty;
      ReadingDate = OrderDetails.ReadingDate;
      IsSuspended = OrderDetails.StatusId == (int)OrdersStatus.OnHold;
      IsEnabled = OrderDetails.StatusId <= (int)OrdersStatus.Pending;
    }

    /// <summary>
    /// Writes the local values back into orderDetails, the same object OrderDetails exposes, and
    /// persists a CurrentState snapshot. The reading is scaled back up, so with 2 decimals 1234
    /// becomes 12340. orderDetails must be set before this is called.
    /// </summary>
    private void SaveLocalStatus()
    {
      orderDetails.ModuleId = LocalMeterId.Value;
      orderDetails.ModelId = LocalModelSelectIx.Value >= 0 ? ModelsList[LocalModelSelectIx.Value].ModelId : 0;
      orderDetails.Reading = (long)(LocalReading.Value * Math.Pow(10, 3 - DecimalPlaces));
      orderDetails.ReadingDate = ReadingDate;
      orderDetails.Notes = LocalOrderNotes;
      var dataToBeSaved = new CurrentState
      {
        OrderDetails = orderDetails,
        OriginalNotes = originalNotes,
        Photos = photoList,
        WasChanged = ChangesMade,
        IsSuspended = IsSuspended
      };
      DataService.Orders_SaveState(dataToBeSaved);
    }

    /// <summary>
    /// Makes the bound controls re-query CanExecute; Save and CancelAll rerun CanSaveCancel here.
    /// </summary>
    private void UpdateButtons()
    {
      ShowPhotosCommand.RaiseCanExecuteChanged();
      SaveCommand.RaiseCanExecuteChanged();
      CancelAllCommand.RaiseCanExecuteChanged();
    }

    public void OnResume()
    {
    }

    public void OnSleep()
    {
    }

    /// <summary>
    /// Releases both subscriptions in case the page is destroyed without going through a navigation
    /// method.
    /// </summary>
    public override void Destroy()
    {
      ServiceUnsubscribe(syncSubscriptionToken, backSubscriptionToken);
      base.Destroy();
    }

    #endregion

    #region PHOTOS
    /// <summary>
    /// Replaced with a new collection on each change rather than modified in place.
    /// </summary>
    public ObservableCollection<TapImage> Photos
    { get => photos; set => SetProperty(ref photos, value); }

    public string PercentLoading
    { get => percentLoading; set => SetProperty(ref percentLoading, value); }

    public string PercentText
    { get => percentText; set => SetProperty(ref percentText, value); }

    public bool IsLoading
    { get => isLoading; set => SetProperty(ref isLoading, value); }

    public bool IsReadOnly
    { get => isReadOnly; set => SetProperty(ref isReadOnly, value); }

    public bool IsModuleReadOnly
    { get => isModuleReadOnly; set => SetProperty(ref isModuleReadOnly, value); }

    public double IsEnabledScan
    { get => isEnabledScan; set => SetProperty(ref isEnabledScan, value); }

    public int Position
    {
      get => position;
      set => SetProperty(ref position, value);
    }
#endregion

    #region ORDER
    public long Reading
    {
      get => reading;
      set => SetProperty(ref reading, value);
    }

    public bool PageHasErrors
    {
      get => pageHasErrors;
      set => SetProperty(ref pageHasErrors, value);
    }

    public bool IsPhotoActive
    {
      get => isPhotoActive;
      set => SetProperty(ref isPhotoActive, value);
    }

    public bool IsShowPhotoEnable
    {
      get => isShowPhotoEnable;
      set => SetProperty(ref isShowPhotoEnable, value);
    }

    public bool IsLoadPhotosEnable
    {
      get => isLoadPhotosEnable;
      set => SetProperty(ref isLoadPhotosEnable, value);
    }

    public bool IsSaveCancelEnable
    {
      get => isSaveCancelEnable;
      set => SetProperty(ref isSaveCancelEnable, value);
    }

    public string ReadingDate
    {
      get => readingDate;
      set => SetProperty(ref readingDate, value);
    }

    public string ReadingTitle
    {
      get => readingTitle;
      set => SetProperty(ref readingTitle, value);
    }

    public ValidatableObject<long?> LocalReading
    {
      get => localReading;
      set => SetProperty(ref localReading, value);
    }

    public ValidatableObject<string> LocalMeterId
    {
      get => localMeterId;
      set => SetProperty(ref localMeterId, value);
    }

    public ValidatableObject<int> LocalModelSelectIx
    {
      get => localModelSelectIx;
      set => SetProperty(ref localModelSelectIx, value);
    }

    public bool ChangesMade
    {
      get => changesMade;
      set => SetProperty(ref changesMade, value);
    }

    public bool NotesChanged
    {
      get => notesChanged;
      set => SetProperty(ref notesChanged, value);
    }

    public string ImageOrderStatus
    {
      get => imageOrderStatus;
      set => SetProperty(ref imageOrderStatus, value);
    }

    /// <summary>
    /// The status image is chosen from the incoming value. A non-null value also rebuilds Address,
    /// for example "Street, 5 2", then a new line and the zip code.
    /// </summary>
    public OrdersConfigLocal OrderDetails
    {
      get => orderDetails;
      set
      {
        switch ((OrdersStatus)value.StatusId)
        {
          case OrdersStatus.Pending:
            ImageOrderStatus = "pending";
            break;
          case OrdersStatus.Completed:
            ImageOrderStatus = "completed";
            break;
          case OrdersStatus.Verifying:
            ImageOrderStatus = "verifying";
            break;
          case OrdersStatus.OnHold:
            ImageOrderStatus = "suspended";
            break;
          default:
            ImageOrderStatus = string.Empty;
            break;
        }

        SetProperty(ref orderDetails, value);
        if (value != null)
        {
          var builder = new StringBuilder(value.StreetName);
          if (!string.IsNullOrEmpty(value.Building))
            builder.Append($", {value.Building}");
          if (!string.IsNullOrEmpty(value.Floor))
            builder.Append($" {value.Floor}");
          if (!string.IsNullOrEmpty(value.ZipCode))
            builder.AppendLine();
          builder.Append($"{value.ZipCode}");

          Address = builder.ToString();
        }
      }
    }

    public List<DevicesModelsLocal> ModelsList
    {
      get => modelsList;
      set => SetProperty(ref modelsList, value);
    }

    public string Address
    {
      get => address;
      set => SetProperty(ref address, value);
    }
    public string Factor
    {
      get => factor;
      set => SetProperty(ref factor, value);
    }

    public int DecimalPlaces
    {
      get => decimalPlaces;
      set => SetProperty(ref decimalPlaces, value);
    }
    public string MeterType
    {
      get => meterType;
      set => SetProperty(ref meterType, value);
    }

    public string SensorInfo
    {
      get => sensorInfo;
      set => SetProperty(ref sensorInfo, value);
    }
    public string SensorPriority
    {
      get => sensorPriority;
      set => SetProperty(ref sensorPriority, value);
    }

    public bool IsEnabled
    {
      get => isEnabled;
      set => SetProperty(ref isEnabled, value);
    }

    /// <summary>
    /// Acts only on a real change and updates StateColor. A change made while not busy is treated
    /// as a user edit. Suspending also hides validation errors, because Save skips validation for
    /// suspended orders.
    /// </summary>
    public bool IsSuspended
    {
      get => isSuspended;
      set
      {
        if (value != isSuspended)
        {
          SetProperty(ref isSuspended, value);
          StateColor = value ? Color.DarkOrange : Color.LightGray;
          if (!IsBusy)
          {            
            ChangesMade = true;
            if (value)
              ValidationService.ShowErrors = false;
            UpdateButtons();
          }
        }
      }
    }

    public Color StateColor
    {
      get => _stateColor;
      set => SetProperty(ref _stateColor, value);
    }

    /// <summary>
    /// Typing different text from OrderDetails.Notes sets NotesChanged. Typing the original text
    /// back does not clear it; only CancelNotes, CancelAll or a synced Save do.
    /// </summary>
    public string LocalOrderNotes
    {
      get => localOrderNotes;
      set
      {
        
        if (value != localOrderNotes)
        {
          SetProperty(ref localOrderNotes, value);
          
          if (!IsBusy && value != OrderDetails.Notes)
          {            
            NotesChanged = true;
            UpdateButtons();
          }
        }
      }
    }
    public bool IsNotesVisible
    {
      get => isNotesVisible;
      set => SetProperty(ref isNotesVisible, value);
    }
    public bool IsGraphVisible
    {
      get => isGraphVisible;
      set => SetProperty(ref isGraphVisible, value);
    }
#endregion
  }
}
