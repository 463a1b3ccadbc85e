/*
 * Manager view of order completion per user. On construction it loads statistics from the
 * supervisor model. If the response is E_OK it sets the global percentage and fills the table,
 * then sorts by execution. Three sort commands reorder Statistics by user id, name or completion.
 * Each flips its own direction for the next tap, resets the others to ascending, and marks the
 * active header "Black".
 */
using Prism.Commands;
using System;
using Prism.Services;
using Prism.Events;
using FreezerReader.Resx;
using FreezerReader.Models;
using static FreezerReader.DataTypes;
using System.Collections.ObjectModel;
using System.Linq;

namespace FreezerReader.ViewModels
{
    public class SupervisorViewModel : ViewModelBase
    {
        public DelegateCommand CommandOrderById { get; private set; }
        public DelegateCommand CommandOrderByName { get; private set; }
        public DelegateCommand CommandOrderByExecution { get; private set; }

        /// <summary>
        /// The load is started without awaiting, so the table fills in after construction.
        /// </summary>
        public SupervisorViewModel(INavigationStack navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator,
            ISupervisorModel model, IDataAccess dataAccess, FreezerReader.Communications.IServerSynch synchService)
            : base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
        {
            Title = AppResources.menuManagement;
            NavigationService.InitStackNavigation("Supervisor");
            supervisorModel = model;

            CommandOrderById = new DelegateCommand(OrderById);
            CommandOrderByName = new DelegateCommand(OrderByName);
            CommandOrderByExecution = new DelegateCommand(OrderByExecution);

            SetRefreshIcon();
            GetStatisticsData();
        }

        #region Global statistics
        private readonly ISupervisorModel supervisorModel;

        /// <summary>
        /// Starts empty, so the table shows no rows if the load fails or returns an error.
        /// </summary>
        private ObservableCollection<OrdersListReport> statistics = new ObservableCollection<OrdersListReport>();
        public ObservableCollection<OrdersListReport> Statistics
        {
            get { return statistics; }
            set { SetProperty(ref statistics, value); }
        }

        /// <summary>
        /// PercentLabel keeps the 0–100 figure for display, and PercentDone holds it as a fraction.
        /// </summary>
        private decimal percentLabel;
        public decimal PercentLabel
        {
            get { return percentLabel; }
            set { SetProperty(ref percentLabel, value); }
        }
        private decimal percentDone;
        public decimal PercentDone
        {
            get { return percentDone; }
            set { SetProperty(ref percentDone, value); }
        }

        /// <summary>
        /// ShowErrorAlert is handed to the model as its error callback. On a null or non-OK result
        /// the previous values stay in place, and IsBusy is still cleared.
        /// </summary>
        private async void GetStatisticsData()
        {
            IsBusy = true;
            OrdersListReportResponse result = await supervisorModel.GetStatisticsAsync(ShowErrorAlert);
            if (result != null && result.result == ErrorCode.E_OK)
            {
                FillStatitics(result.GlobalStatistic);
                Statistics = new ObservableCollection<OrdersListReport>(result.Data);
                OrderReset();
                // After the reset this sorts by CompleteStatistic ascending, and the next tap on
                // that column sorts descending.
                OrderByExecution();
            }
            IsBusy = false;
        }

        /// <summary>
        /// Example: a percent of 75 gives PercentLabel 75 and PercentDone 0.75.
        /// </summary>
        private void FillStatitics(decimal percent)
        {
            PercentLabel = percent;
            PercentDone = percent / 100;
        }

        #endregion

        #region Definition and columns for sorting the table
        bool _ascending_id;
        bool _ascending_name;
        bool _ascending_execution;

        private string textHeaderId;
        private string textHeaderName;
        private string textHeaderExecution;

        public string TextHeaderId
        {
            get => textHeaderId;
            set => SetProperty(ref textHeaderId, value);
        }

        public string TextHeaderName
        {
            get => textHeaderName;
            set => SetProperty(ref textHeaderName, value);
        }

        public string TextHeaderExecution
        {
            get => textHeaderExecution;
            set => SetProperty(ref textHeaderExecution, value);
        }

        /// <summary>
        /// Every sort calls this, so only the last-used column keeps a flipped direction and a
        /// black header.
        /// </summary>
        private void OrderReset()
        {
            _ascending_id = true;
            _ascending_name = true;
            _ascending_execution = true;

            TextHeaderId = "White";
            TextHeaderName = "White";
            TextHeaderExecution = "White";
        }

        /// <summary>
        /// Example: _ascending_id is true, so the rows are sorted by UserId ascending. False is
        /// saved before OrderReset sets all flags to true, and is then restored, so the next tap
        /// sorts descending.
        /// </summary>
        private void OrderById()
        {
            Statistics = new ObservableCollection<OrdersListReport>(_ascending_id ?
                    Statistics.OrderBy(o => o.UserId) : Statistics.OrderByDescending(o => o.UserId));
            bool bAscending = !_ascending_id;
            OrderReset();
            _ascending_id = bAscending;
            TextHeaderId = "Black";
        }

        /// <summary>
        /// Same toggle pattern, keyed on FullName.
        /// </summary>
        private void OrderByName()
        {
            Statistics = new ObservableCollection<OrdersListReport>(_ascending_name ?
                    Statistics.OrderBy(o => o.FullName) : Statistics.OrderByDescending(o => o.FullName));
            bool bAscending = !_ascending_name;
            OrderReset();
            _ascending_name = bAscending;
            TextHeaderName = "Black";
        }

        /// <summary>
        /// Same toggle pattern, keyed on CompleteStatistic.
        /// </summary>
        private void OrderByExecution()
        {
            Statistics = new ObservableCollection<OrdersListReport>(_ascending_execution ?
                    Statistics.OrderBy(o => o.CompleteStatistic) : Statistics.OrderByDescending(o => o.CompleteStatistic));
            bool bAscending = !_ascending_execution;
            OrderReset();
            _ascending_execution = bAscending;
            TextHeaderExecution = "Black";
        }

        #endregion

    }
}
