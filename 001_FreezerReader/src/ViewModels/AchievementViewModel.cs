/*
 * View model for a summary screen that lists work orders with a completion percentage and lets the
 * user re-sort and delete them. Construction starts a fetch from the server, but the displayed
 * list is only rebuilt in OnSyncStatusChanged, which reads the local copy and re-applies the last
 * sort. Sort column, direction, option choice and header colours are static fields, so a new
 * instance of the page restores the previous ordering. Every sort command funnels into
 * OrderByType, which rewrites those static fields.
 */
using static FreezerReader.DataTypes;
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Models;
using FreezerReader.Resx;
using FreezerReader.Utils;
using FreezerReader.Views;
using Prism.Commands;
using Prism.Common;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Essentials;

namespace FreezerReader.ViewModels {
	public partial class AchievementViewModel : ViewModelBase {
		readonly IOrdersModel OrdersModel;
		/// <summary>
		/// Static so only the first instance created asks GetOrdersAsync to sync first; it stays
		/// true if that call throws, so the next instance tries again.
		/// </summary>
		static bool syncFirst = true;

		/// <summary>
		/// The values 0, 1 and 2 also serve as optionOrder values, which OptionByUser relies on
		/// when it copies optionOrder into optionColumn.
		/// </summary>
		const int module_column = 0;
		const int model_column = 1;
		const int date_column = 2;
		const int status_column = 4;
		const int local_column = 8;
		const int sensor_column = 9;

		public DelegateCommand Explanation { get; private set; }
		/// <summary>
		/// Direction last applied per column; OrderByType resets all of them to true and then
		/// stores the chosen direction for the sorted column.
		/// </summary>
		static bool ascending_status = false;
		static bool ascending_local = false;
		static bool ascending_module = false;
		static bool ascending_model = false;
		static bool ascending_date = false;
		static bool ascending_sensor = false;

		/// <summary>
		/// Column and direction re-applied by FillDisplayOrders after every reload; by default the
		/// list is sorted by status, ascending.
		/// </summary>
		static int optionColumn = status_column;
		static bool optionSort = true;
		/// <summary>
		/// Index of the user-selected secondary column: 0 module, 1 model, 2 date.
		/// </summary>
		static int optionOrder = 0;
		static bool optionModule = true;
		static bool optionModel = false;
		static bool optionDate = false;

		public DelegateCommand CommandOrderByStatus { get; private set; } // optionColumn = 4
		public DelegateCommand CommandOrderByLocal { get; private set; } // optionColumn = 8
		public DelegateCommand CommandOrderBySensor { get; private set; } // optionColumn = 9
		public DelegateCommand CommandOrderByOption { get; private set; } // optionColumn = previous optionColumn
		public DelegateCommand CommandOptionByUser { get; private set; } // optionColumn = next optionColumn

		public DelegateCommand CommandSelect { get; private set; }
		public DelegateCommand<DisplayWorkOrder> CommandOrderDelete { get; private set; }

		// Constructor
		public AchievementViewModel(INavigationStack navigationService, IPageDialogService pageDialogService, IEventAggregator eventAggregator,
			IOrdersModel model, IDataAccess dataAccess, IServerSynch synchService)
			: base(navigationService, pageDialogService, dataAccess, synchService, eventAggregator) {
			Title = AppResources.lblSummary;
			navigationService.InitStackNavigation("Achievement");
			OrdersModel = model;

			Explanation = new DelegateCommand(Explain);
			CommandOrderDelete = new DelegateCommand<DisplayWorkOrder>(OrderDelete);
			CommandOrderByStatus = new DelegateCommand(OrderByStatus);
			CommandOrderByLocal = new DelegateCommand(OrderByLocal);
			CommandOrderBySensor = new DelegateCommand(OrderBySensor);
			CommandOrderByOption = new DelegateCommand(OrderByOption);
			CommandOptionByUser = new DelegateCommand(OptionByUser);
			CommandSelect = new DelegateCommand(SelCommand);

			IsSupervisor = PersistentData.GetProfile() == (int)UserProfile.SUPERVISOR;

			GetAllOrdersData();
		}
		void SelCommand() { }
		void Explain() {
			PopupNavigation.Instance.PushAsync(new ColorsExplanation());
		}


		public ObservableCollection<DisplayWorkOrder> ListOrders {
			get { return listOrders; }
			set { SetProperty(ref listOrders, value); }
		}

		public DisplayWorkOrder Selected {
			get { return selected; }
			set { SetProperty(ref selected, value); }
		}

		public DelegateCommand<DisplayWorkOrder> SelecOrderCommand => selOrderCommand ?? (selOrderCommand = new DelegateCommand<DisplayWorkOrder>(ShowOrderDetails));

		public string PercentDone {
			get { return percentDone; }
			set { SetProperty(ref percentDone, value); }
		}

		public double ProgressPercent {
			get { return progressPercent; }
			set { SetProperty(ref progressPercent, value); }
		}

		/// <summary>
		/// Drops the sync subscription before navigating, so sync events no longer rebuild this
		/// list while the details page is open.
		/// </summary>
		async void ShowOrderDetails(DisplayWorkOrder paramData) {
			IsBusy = true;
			ServiceUnsubscribe(syncSubscriptionToken, null);

			var data = new NavigationParameters {
				{ "OrderId", paramData.OrderId }
			};
			await NavigationService.NavigateToAsync("OrderDetails", data);

			IsBusy = false;
		}

		/// <summary>
		/// Only triggers the server fetch and ignores its result; the list is refilled when a sync
		/// status change arrives. Exceptions are swallowed so IsBusy is always cleared.
		/// </summary>
		async void GetAllOrdersData() {
			IsBusy = true;
			try {
				SetRefreshIcon(CommStatusOption.Current);
				// Gets orders from server and caches them locally
				await OrdersModel.GetOrdersAsync(GetOrdersMode.AllOrder, GetOrdersSource.FromServer, syncFirst);
				syncFirst = false;
			}
			catch {	}

			IsBusy = false;
		}

		/// <summary>
		/// Converts the local orders to display rows, computes the completed share, then re-sorts
		/// with the saved column and direction.
		/// </summary>
		void FillDisplayOrders(List<OrdersConfigLocal> orders) {
			var displayOrders = OrdersModel.GetDisplayListOrders(orders);
			ListOrders = new ObservableCollection<DisplayWorkOrder>(displayOrders);
			var done = listOrders.Count(x => x.StatusId == (int)OrdersStatus.Completed);
			var total = listOrders.Count();
			// With no orders the bar shows full; for example 3 completed of 8 gives 0.375, shown
			// as "37 %" because the cast truncates.
			ProgressPercent = (total == 0) ? 1 : (double)done / total;
			int percent = (int)(ProgressPercent * 100);
			PercentDone = percent.ToString("0.##") + " %";

			OrderByType(optionColumn, optionSort);
		}

		public bool IsSupervisor {
			get { return isSupervisor; }
			set { SetProperty(ref isSupervisor, value); }
		}

		public bool OptionModule {
			get { return optionModule; }
			set { SetProperty(ref optionModule, value); }
		}
		public bool OptionModel {
			get { return optionModel; }
			set { SetProperty(ref optionModel, value); }
		}
		public bool OptionDate {
			get { return optionDate; }
			set { SetProperty(ref optionDate, value); }
		}

		/// <summary>
		/// Header colour strings are static so a recreated page shows the same highlighted header.
		/// </summary>
		static string textHeaderStatus;
		public string TextHeaderStatus {
			get { return textHeaderStatus; }
			set { SetProperty(ref textHeaderStatus, value); }
		}
		static string textHeaderLocal;
		public string TextHeaderLocal {
			get { return textHeaderLocal; }
			set { SetProperty(ref textHeaderLocal, value); }
		}
		static string textHeaderModule;
		public string TextHeaderModule {
			get { return textHeaderModule; }
			set { SetProperty(ref textHeaderModule, value); }
		}

		/// <summary>
		/// Sorts the current list into a new collection and records column and direction. Toggle
		/// commands pass the negation of the stored flag; since every other flag is reset to true
		/// here, returning to a column sorted earlier always starts with descending order.
		/// </summary>
		void OrderByType(int column, bool ascending) {
			ascending_status = ascending_local = ascending_module = ascending_model = ascending_date = ascending_sensor = true;
			TextHeaderStatus = TextHeaderLocal = TextHeaderModule = "LightGray";

			switch (column) {
				case module_column:
					ascending_module = ascending;
					TextHeaderModule = "White";
					ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_module ? 
						ListOrders.OrderBy(o => o.ModuleId) :
						ListOrders.OrderByDescending(o => o.ModuleId));
				break;
				case model_column:
					ascending_model = ascending;
					// Module, model and date share the module header, so any of the three option
					// columns highlights it.
					TextHeaderModule = "White";
					ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_model ?
						ListOrders.OrderBy(o => o.ModelId).ThenByDescending(n =>n.Date) :
						ListOrders.OrderByDescending(o => o.ModelId).ThenByDescending(n => n.Date));
				break;
				case date_column:
					ascending_date = ascending;
					TextHeaderModule = "White";
					ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_date ?
							ListOrders.OrderBy(o => o.Date) :
							ListOrders.OrderByDescending(o => o.Date));
				break;
				case status_column:
					ascending_status = ascending;
					TextHeaderStatus = "White";
					ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_status ?
						ListOrders.OrderBy(o => o.StatusId).ThenByDescending(n => n.Date) :
						ListOrders.OrderByDescending(o => o.StatusId).ThenByDescending(n => n.Date));
				break;
				case local_column:
					ascending_local = ascending;
					TextHeaderLocal = "White";
					ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_local?
						ListOrders.OrderBy(o => o.LocationId) : ListOrders.OrderByDescending(o => o.LocationId));
				break;
				case sensor_column:
					ascending_sensor = ascending;
					TextHeaderStatus = "White";
					// Builds a signed integer key from the reading, e.g. Signal "-", Temperature
					// 3, DotDecimal 5 gives -35, so negative readings order below positive ones.
					Func<DisplayWorkOrder, int> reading = o => (o.Signal == "-" ? -1 : 1) * (o.Temperature * 10 + o.DotDecimal);
					ListOrders = new ObservableCollection<DisplayWorkOrder>(ascending_sensor ?
						ListOrders.OrderBy(reading) : ListOrders.OrderByDescending(reading));
				break;
			}
			optionColumn = column;
			optionSort = ascending;
		}

		/// <summary>
		/// Completed orders cannot be deleted and only produce a message. Orders past Pending go
		/// through OrdersModel; others are removed through DataService. Both paths then re-run the
		/// fetch so the list refreshes on the next sync event.
		/// </summary>
		async void OrderDelete(DisplayWorkOrder order) {
			if (order.StatusId != (int)OrdersStatus.Completed) {
				if (order.StatusId > (int)OrdersStatus.Pending) {
					await OrdersModel.DeleteOrderAsync(order.OrderId);
					GetAllOrdersData();
				}
				else {
					DataService.Orders_DeleteNew(order.OrderId, true, false);
					GetAllOrdersData();
				}
			}
			else {
				var flash = new Prism.Services.DependencyService().Get<IFlashMessages>();
				flash.LongAlert(AppResources.msgCannotDelete);
			}
		}

		void OrderByStatus () {
			OrderByType(status_column, !ascending_status);
		}

		void OrderByLocal() {
			OrderByType(local_column, !ascending_local);
		}

		void OrderBySensor() {
			OrderByType(sensor_column, !ascending_sensor);
		}

		/// <summary>
		/// Toggles the direction of whichever option column (module, model or date) the user last
		/// picked.
		/// </summary>
		void OrderByOption() {
			switch (optionOrder) {
				case 0: OrderByType(module_column, !ascending_module); break;
				case 1: OrderByType(model_column, !ascending_model); break;
				case 2: OrderByType(date_column, !ascending_date); break;
			}
		}

		/// <summary>
		/// Cycles the option 0→1→2→0, sets exactly one of the three option flags, and sorts by the
		/// new column using its stored flag instead of flipping it.
		/// </summary>
		void OptionByUser() {
			OptionModule = OptionModel = OptionDate = false;
			optionOrder = (optionOrder + 1) % 3;
			optionColumn = optionOrder;
			bool ascending = true;
			switch (optionOrder) {
				case 0: OptionModule = true; ascending = ascending_module; break;
				case 1: OptionModel = true; ascending = ascending_model; break;
				case 2: OptionDate = true; ascending = ascending_date; break;
			}
			OrderByType(optionColumn, ascending);
		}

		/// <summary>
		/// Reads only the local store, never the server; any failure leaves the current list
		/// unchanged.
		/// </summary>
		public override async void OnSyncStatusChanged(SyncStatusChanged newStatus) {
			base.OnSyncStatusChanged(newStatus);
			try {
				var orders = await OrdersModel.GetOrdersAsync(GetOrdersMode.AllOrder, GetOrdersSource.LocalOnly, false);
				FillDisplayOrders(orders);
			}
			catch { }
		}

		/// <summary>
		/// Unsubscribes here as well, so a page destroyed without opening details stops receiving
		/// sync events.
		/// </summary>
		public override void Destroy() {
			ServiceUnsubscribe(syncSubscriptionToken, null);
			base.Destroy();
		}
		private DisplayWorkOrder selected;
		private DelegateCommand<DisplayWorkOrder> selOrderCommand;
		private string percentDone;
		private double progressPercent;
		/// <summary>
		/// Starts empty so FillDisplayOrders and OrderByType never work on a null list.
		/// </summary>
		private ObservableCollection<DisplayWorkOrder> listOrders = new ObservableCollection<DisplayWorkOrder>();
		private bool isSupervisor;
	}
}
