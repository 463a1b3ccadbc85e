/*
 * Loads alarms through IAlarmsModel, wraps them as DisplayAlarms in an observable list with a
 * processed-percentage readout, and keeps track of which column the list is sorted by and in which
 * direction. The constructor starts the first load. That load forces a server sync only until the
 * first successful load in the process, because syncFirst is static; later reloads come from
 * OnSyncStatusChanged without forcing a sync. Sort state, the cycling option column and the header
 * texts are static fields, so they carry over to every later instance. Opening an alarm's details,
 * or destroying the view model, unsubscribes the sync event through the base class token.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Commands;
using Prism.Events;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using static FreezerReader.DataTypes;
using FreezerReader.Models;
using FreezerReader.Communications;
using FreezerReader.Views;
using FreezerReader.LocalDb.Tables;

namespace FreezerReader.ViewModels
{
    public class AlarmsViewModel : ViewModelBase
    {
        private readonly IAlarmsModel AlarmsModel;
        private ObservableCollection<DisplayAlarms> listAlarms;
        private DisplayWorkOrder selected;
        private DelegateCommand<DisplayAlarms> selOrderCommand;
        private string percentDone;
        private double progressPercent;
        private bool isSupervisor;

        /// <summary>
        /// Becomes false once any instance has loaded successfully; a failed load leaves it true,
        /// so the next attempt still forces a sync.
        /// </summary>
        private static bool syncFirst = true;
        /// <summary>
        /// One direction flag per column. OrderByType resets all of them to true and then sets only
        /// the chosen column, so at most one of them is false at a time.
        /// </summary>
        private static bool ascending_status = false;
        private static bool ascending_local = false;
        private static bool ascending_module = false;
        private static bool ascending_model = false;
        private static bool ascending_date = false;
        /// <summary>
        /// Last column and direction given to OrderByType; FillDisplayAlarms reapplies them after
        /// every reload.
        /// </summary>
        private static int optionColumn = (int)SelectedColumn.STATUS;
        private static bool optionSort = true;

        /// <summary>
        /// Index that OptionByUser cycles through 0, 1 and 2, and compares against SelectedColumn
        /// values to pick the switchable third column.
        /// </summary>
        private static int optionOrder = 0;
        /// <summary>
        /// Backing fields for OptionModule, OptionModel and OptionDate; OptionByUser raises at most
        /// one of them.
        /// </summary>
        private static bool optionModule = true;
        private static bool optionModel = false;
        private static bool optionDate = false;

        /// <summary>
        /// Static backing fields: SetProperty writes values shared by all instances but raises the
        /// change notice only on the instance it is called on.
        /// </summary>
        private static string textHeaderStatus;
        private static string textHeaderLocal;
        private static string textHeaderModule;

        public DelegateCommand Explanation { get; private set; }
        public DelegateCommand CommandOrderByStatus { get; private set; }
        public DelegateCommand CommandOrderByLocal { get; private set; }
        public DelegateCommand CommandOrderByOption { get; private set; }
        public DelegateCommand CommandOptionByUser { get; private set; }
        public DelegateCommand CommandSelect { get; private set; }
        public DelegateCommand<DisplayWorkOrder> CommandOrderDelete { get; private set; }


        public AlarmsViewModel(INavigationStack navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator,
                                IAlarmsModel model, IDataAccess dataAccess, IServerSynch synchService) :
            base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
        {
            
            Title = FreezerReader.Resx.AppResources.lblAlarm;
            navigationService.InitStackNavigation("Alarms");

            AlarmsModel = model;

            Explanation = new DelegateCommand(Explain);
            CommandOrderByStatus = new DelegateCommand(OrderByStatus);
            CommandOrderByLocal = new DelegateCommand(OrderByLocal);
            CommandOrderByOption = new DelegateCommand(OrderByOption);
            CommandOptionByUser = new DelegateCommand(OptionByUser);
            CommandSelect = new DelegateCommand(SelCommand);

            // Computed once from the stored profile; nothing in this class refreshes it.
            IsSupervisor = (PersistentData.GetProfile() == (int)UserProfile.SUPERVISOR);

            // GetAlarmsData is async void, so the constructor returns before the alarms arrive,
            // and IsBusy stays true until the load ends.
            GetAlarmsData();
        }

        private void SelCommand()
        {
        }

        private void Explain()
        {
            PopupNavigation.Instance.PushAsync(new AlarmsExplanation(), true);
        }

        #region Orders list
        //Orders List
        public ObservableCollection<DisplayAlarms> ListAlarms
        {
            get
            {
                return listAlarms;
            }
            set
            {
                SetProperty(ref listAlarms, value);
            }
        }

        public DisplayWorkOrder Selected
        {
            get
            {
                return selected;
            }
            set
            {
                SetProperty(ref selected, value);
            }
        }

        public DelegateCommand<DisplayAlarms> SelecOrderCommand
        {
            get
            {

                // Created on first read and cached, so every reader gets the same command
                // instance.
                if (selOrderCommand == null)
                {
                    selOrderCommand = new DelegateCommand<DisplayAlarms>(ShowAlarmDetails);
                }
                return selOrderCommand;
            }
        }

        public string PercentDone
        {
            get
            {
                return percentDone;
            }
            set
            {
                SetProperty(ref percentDone, value);
            }
        }

        public double ProgressPercent
        {
            get
            {
                return progressPercent;
            }
            set
            {
                SetProperty(ref progressPercent, value);
            }
        }
        #endregion

        #region Commands
        private async void ShowAlarmDetails(DisplayAlarms paramData)
        {
            IsBusy = true;

            //Unregister Synch event in Details Page
            ServiceUnsubscribe(syncSubscriptionToken);

            // Passes the alarm's LocationId, ModuleId and Date as named parameters to the details
            // page.
            await NavigationService.NavigateToAsync("AlarmDetails", new Prism.Navigation.NavigationParameters
            {
                { "LocationId", paramData.LocationId},
                { "ModuleId", paramData.ModuleId },
                { "Date", paramData.Date }
            });

            IsBusy = false;
        }
        #endregion
        
        #region Task Methods
        private async void GetAlarmsData()
        {
            IsBusy = true;
            
            try
            {
                //Activate and check Icon refresh
                SetRefreshIcon(CommStatusOption.Current);

                // Passing syncFirst forces a sync only on the first successful load.
                List<AlarmsLocal> listaAlarms = await AlarmsModel.GetAlarmsAsync(syncFirst);


                //Fill up DataPacks list & and calculate completed %
                FillDisplayAlarms(listaAlarms);

                //Reset synch flag
                syncFirst = false;
            }
            catch
            {
                // Any exception from the load or from filling the list ends here, and IsBusy is
                // still cleared below.
                ShowFlashMessage(Resx.AppResources.flashSynchFailed);
            }
            IsBusy = false;
        }
        
        private void FillDisplayAlarms(List<AlarmsLocal> alarms)
        {
            // Replaces the whole collection, so each reload raises one ListAlarms change.
            ListAlarms = new ObservableCollection<DisplayAlarms>(AlarmsModel.GetDisplayListAlarms(alarms));

            //Calculate Percent (done)
            int Completed = listAlarms.Count(alarm => alarm.Processed);
            int Total = listAlarms.Count();
            if (Total > 0)
            {
                // A fraction between 0 and 1: for example, 3 processed out of 8 gives 0.375.
                ProgressPercent = (double)Completed / Total;
            }
            else
            {
                ProgressPercent = 0;
            }
            // Truncates rather than rounds: 0.375 becomes 37, and PercentDone becomes "37 %". An
            // empty list gives "0 %".
            int valor = (int)(ProgressPercent * 100);

            PercentDone = valor.ToString("0.##") + " %";

            // Reapplies the stored column and direction, so a reload keeps the user's sort state.
            OrderByType(optionColumn, optionSort);
        }

        public bool IsSupervisor
        {
            get
            {
                return isSupervisor;
            }
            set
            {
                SetProperty(ref isSupervisor, value);
            }
        }

        public bool OptionModule
        {
            get
            {
                return optionModule;
            }
            set
            {
                SetProperty(ref optionModule, value);
            }
        }

        public bool OptionModel
        {
            get
            {
                return optionModel;
            }
            set
            {
                SetProperty(ref optionModel, value);
            }
        }

        public bool OptionDate
        {
            get
            {
                return optionDate;
            }
            set
            {
                SetProperty(ref optionDate, value);
            }
        }
        

        public string TextHeaderStatus
        {
            get
            {
                return textHeaderStatus;
            }
            set
            {
                SetProperty(ref textHeaderStatus, value);
            }
        }
        
        public string TextHeaderLocal
        {
            get
            {
                return textHeaderLocal;
            }
            set
            {
                SetProperty(ref textHeaderLocal, value);
            }
        }

        public string TextHeaderModule
        {
            get
            {
                return textHeaderModule;
            }
            set
            {
                SetProperty(ref textHeaderModule, value);
            }
        }

        /// <summary>
        /// Records a sort request. Every direction flag is reset to ascending, only the chosen
        /// column takes the given direction, all three header texts are set to "LightGray", and the
        /// column and direction are stored for the next reload. A column that matches no case still
        /// resets every flag and is stored.
        /// </summary>
        private void OrderByType(int column, bool ascending)
        {
            //Order by Type
            ascending_status = true;
            ascending_local = true;
            ascending_module = true;
            ascending_model = true;
            ascending_date = true;

            switch (column)
            {
                case (int)SelectedColumn.STATUS:
                    ascending_status = ascending;
                    break;
                case (int)SelectedColumn.LOCAL_DESCRIP:
                    ascending_local = ascending;
                    break;
                case (int)SelectedColumn.MODULE:
                    ascending_module = ascending;
                    break;
                case (int)SelectedColumn.MODEL_DESCRIP:
                    ascending_model = ascending;
                    break;
                case (int)SelectedColumn.DATE:
                    ascending_date = ascending;
                    break;
            }

            TextHeaderStatus = "LightGray";
            TextHeaderLocal = "LightGray";
            TextHeaderModule = "LightGray";

            optionColumn = column;
            optionSort = ascending;
        }

        private void OrderByStatus()
        {
            // Toggles the status direction: if status is ascending, a tap makes it descending, and
            // the next tap makes it ascending again. Coming from another column, the reset flag is
            // true, so the first tap gives descending.
            OrderByType((int)SelectedColumn.STATUS, !ascending_status);
        }

        private void OrderByLocal()
        {
            OrderByType((int)SelectedColumn.LOCAL_DESCRIP, !ascending_local);
        }

        /// <summary>
        /// Reverses the direction of whichever column optionOrder currently selects; a value that
        /// matches none of the three cases does nothing.
        /// </summary>
        private void OrderByOption()
        {
            //Order by option
            switch (optionOrder)
            {
                case (int)SelectedColumn.MODULE:
                    OrderByType((int)SelectedColumn.MODULE, !ascending_module);
                    break;
                case (int)SelectedColumn.MODEL_DESCRIP:
                    OrderByType((int)SelectedColumn.MODEL_DESCRIP, !ascending_model);
                    break;
                case (int)SelectedColumn.DATE:
                    OrderByType((int)SelectedColumn.DATE, !ascending_date);
                    break;
                default:
                    break;
            }
        }
        #endregion

        /// <summary>
        /// Moves the third column to the next option instead of reversing it. optionOrder steps 0,
        /// 1, 2, 0, the matching Option flag is raised, and the column is stored with its current
        /// flag, not inverted. optionOrder is used directly as the SelectedColumn value, so a step
        /// that matches no case raises no flag and stores ascending.
        /// </summary>
        private void OptionByUser()
        {
            OptionModule = false;
            OptionModel = false;
            OptionDate = false;
            optionOrder = (optionOrder + 1) % 3;
            optionColumn = optionOrder;
            bool sorting = true;

            switch (optionOrder)
            {
                case (int)SelectedColumn.MODULE:
                    OptionModule = true;
                    sorting = ascending_module;
                    break;
                case (int)SelectedColumn.MODEL_DESCRIP:
                    OptionModel = true;
                    sorting = ascending_model;
                    break;
                case (int)SelectedColumn.DATE:
                    OptionDate = true;
                    sorting = ascending_date;
                    break;
                default:
                    break;
            }
            OrderByType(optionColumn, sorting);
        }

        //Override of Method for handling Synch process outside List of Orders
        public async override void OnSyncStatusChanged(SyncStatusChanged newStatus)
        {
            // Lets the base class handle the new status first, then reloads without forcing a
            // sync.
            base.OnSyncStatusChanged(newStatus);

            try
            {
                List<AlarmsLocal> alarmsList = await AlarmsModel.GetAlarmsAsync(false);

                //Fill up DataPacks list & and calculate completed %
                FillDisplayAlarms(alarmsList);
            }
            catch (Exception)
            {
                ShowFlashMessage(Resx.AppResources.flashSynchFailed);
            }
        }

        public override void Destroy()
        {
            // Drops the sync subscription before base cleanup, so no sync event reaches a
            // destroyed view model.
            ServiceUnsubscribe(syncSubscriptionToken);
            base.Destroy();
        }
    }
}
