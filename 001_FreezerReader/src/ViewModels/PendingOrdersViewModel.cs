/*
 * Shows the pending work orders as a sortable table. On construction it fetches pending orders
 * from the server through the orders model and converts them to display rows. It then sorts them
 * by priority. Four sort commands each reorder ListOrders by one column, flip that column's
 * direction for the next tap, reset the other columns to ascending, and mark the active header
 * "Black" and the rest "White". Selecting a row navigates to that order's details.
 */
using static FreezerReader.DataTypes;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Views;
using Prism.Commands;
using Prism.Events;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace FreezerReader.ViewModels
{
    public class PendingOrdersViewModel : ViewModelBase
    {
        public DelegateCommand Explanation { get; private set; }
        public DelegateCommand CommandOrderByType { get; private set; }
        public DelegateCommand CommandOrderByPriority { get; private set; }
        public DelegateCommand CommandOrderByLocal { get; private set; }
        public DelegateCommand CommandOrderByAddress { get; private set; }

        /// <summary>
        /// The constructor starts the data load without awaiting it, so the page is built while
        /// orders are still arriving.
        /// </summary>
        public PendingOrdersViewModel(INavigationStack navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator,
               IOrdersModel model, IDataAccess dataAccess, FreezerReader.Communications.IServerSynch synchService)
              : base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator)
        {
            ordersModel = model;
            Title = AppResources.menuPending;
            NavigationService.InitStackNavigation("PendingOrders");
            Explanation = new DelegateCommand(Explain);            
            CommandOrderByType =  new DelegateCommand(OrderByType);
            CommandOrderByPriority = new DelegateCommand(OrderByPriority);
            CommandOrderByLocal = new DelegateCommand(OrderByLocal);
            CommandOrderByAddress = new DelegateCommand(OrderByAddress);
            SetRefreshIcon();
            GetPendingOrdersData();
        }

        private void Explain()
        {
            PopupNavigation.Instance.PushAsync(new ColorsExplanation());
        }

        #region List of pending orders
        private readonly IOrdersModel ordersModel;
        private ObservableCollection<DisplayWorkOrder> listOrders = new ObservableCollection<DisplayWorkOrder>();
        public ObservableCollection<DisplayWorkOrder> ListOrders
        {
            get { return listOrders; }
            set { SetProperty(ref listOrders, value); }
        }

        private DelegateCommand<DisplayWorkOrder> selOrderCommand;
        /// <summary>
        /// The command is created on first access and reused afterwards.
        /// </summary>
        public DelegateCommand<DisplayWorkOrder> SelecOrderCommand => selOrderCommand ?? (selOrderCommand = new DelegateCommand<DisplayWorkOrder>(ShowOrderDetails));

        private async void ShowOrderDetails(DisplayWorkOrder paramData)
        {
            IsBusy = true;
            // Drops this page's sync-status subscription before leaving, so it no longer reacts to
            // sync events. Only the sync token is passed.
            ServiceUnsubscribe(syncSubscriptionToken, null);
            await NavigationService.NavigateToAsync("OrderDetails",
                      new Prism.Navigation.NavigationParameters { { "OrderId", paramData.OrderId } });
            IsBusy = false;
        }

        /// <summary>
        /// IsBusy stays true until the list has been built and sorted. The refresh icon is then
        /// re-read from the current sync status.
        /// </summary>
        private async void GetPendingOrdersData()
        {
            IsBusy = true;
            List<OrdersConfigLocal> orderList = await ordersModel.GetOrdersAsync(GetOrdersMode.PendingOrders, GetOrdersSource.FromServer);
            ListOrders = new ObservableCollection<DisplayWorkOrder>(ordersModel.GetDisplayListOrders(orderList));
            // All columns are reset to ascending first, so the call below sorts by priority
            // ascending and leaves the next priority tap set to descending.
            OrderReset();
            OrderByPriority();
            SetRefreshIcon();
            IsBusy = false;
        }

        #endregion

        #region Definition and columns for sorting the table
        private bool ascending_type;
        private bool ascending_priority;
        private bool ascending_local;
        private bool ascending_address;

        private string textHeaderType;
        private string textHeaderPriority;
        private string textHeaderLocal;
        private string textHeaderAddress;

        public string TextHeaderType
        {
            get => textHeaderType;
            set => SetProperty(ref textHeaderType, value);
        }

        public string TextHeaderPriority
        {
            get => textHeaderPriority;
            set => SetProperty(ref textHeaderPriority, value);
        }

        public string TextHeaderLocal
        {
            get => textHeaderLocal;
            set => SetProperty(ref textHeaderLocal, value);
        }

        public string TextHeaderAddress
        {
            get => textHeaderAddress;
            set => SetProperty(ref textHeaderAddress, value);
        }

        /// <summary>
        /// Puts every column back to ascending with a white header. Every sort method calls it, so
        /// only the last-sorted column keeps a flipped direction.
        /// </summary>
        private void OrderReset()
        {
            ascending_type = true;
            ascending_priority = true;
            ascending_local = true;
            ascending_address = true;

            TextHeaderType = "White";
            TextHeaderPriority = "White";
            TextHeaderLocal = "White";
            TextHeaderAddress = "White";
        }

        /// <summary>
        /// Example: ascending_type is true, so the list is sorted by TypeId ascending. The flag is
        /// saved as false, OrderReset sets every flag to true, and the saved false is restored. The
        /// next tap therefore sorts descending.
        /// </summary>
        private void OrderByType()
        {
            ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_type ?
                    ListOrders.OrderBy(o => o.TypeId) : ListOrders.OrderByDescending(o => o.TypeId));
            // The flipped value must be captured before OrderReset, which would otherwise
            // overwrite it with true.
            bool bAscending = !ascending_type;
            OrderReset();
            ascending_type = bAscending;
            TextHeaderType = "Black";
        }

        /// <summary>
        /// Same toggle pattern as OrderByType, keyed on Priority.
        /// </summary>
        private void OrderByPriority()
        {
            ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_priority ?
                    ListOrders.OrderBy(o => o.Priority) : ListOrders.OrderByDescending(o => o.Priority));
            bool bAscending = !ascending_priority;
            OrderReset();
            ascending_priority = bAscending;
            TextHeaderPriority = "Black";
        }

        /// <summary>
        /// Same toggle pattern, keyed on LocationId.
        /// </summary>
        private void OrderByLocal()
        {
            ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_local ?
                    ListOrders.OrderBy(o => o.LocationId) : ListOrders.OrderByDescending(o => o.LocationId));
            bool bAscending = !ascending_local;
            OrderReset();
            ascending_local = bAscending;
            TextHeaderLocal = "Black";
        }

        /// <summary>
        /// Same toggle pattern, keyed on Address.
        /// </summary>
        private void OrderByAddress()
        {
            ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_address ?
                    ListOrders.OrderBy(o => o.Address) : ListOrders.OrderByDescending(o => o.Address));
            bool bAscending = !ascending_address;
            OrderReset();
            ascending_address = bAscending;
            TextHeaderAddress = "Black";
        }

        #endregion

    }

}
