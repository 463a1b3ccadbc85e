/*
 * Drives the side menu. It loads the operator name, entity name, profile, version and logo from
 * persisted data, decides which menu entries are shown and at which grid rows, and highlights the
 * current page. Visibility depends on the profile id, and for management also on the alarm and
 * report masks being non-zero. Selecting an entry updates the highlight and the PageStart row,
 * records the page in App.CurrentPage and navigates to it. ChangeUser wipes local data after
 * confirmation and returns to login, and ShowPolicy opens the privacy policy through the system
 * launcher.
 */
using System;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using FreezerReader.Communications;
using FreezerReader.Resx;
using Xamarin.Essentials;



namespace FreezerReader.ViewModels
{
    public class MasterViewModel : BindableBase
    {
        private readonly INavigationStack navigationStackService;

        public DelegateCommand<string> NavigateCommand { get; private set; }
        public DelegateCommand ChangeUserCommand { get; private set; }
        public DelegateCommand ShowPolicyCommand { get; private set; }
        private IPageDialogService DialogService { get; set; }
        private IDataAccess DataService { get; set; }

        /// <summary>
        /// Row value bound to the view. ClearPageColor sets it from the selected page and falls
        /// back to 3.
        /// </summary>
        private int pageStart = 3;

        private int achievementRow;
        public int AchievementRow
        {
            get { return achievementRow; }
            set { SetProperty(ref achievementRow, value); }
        }
        private int alarmsRow;
        public int AlarmsRow
        {
            get { return alarmsRow; }
            set { SetProperty(ref alarmsRow, value); }
        }
        private int newInstallRow;
        public int NewInstallRow
        {
            get { return newInstallRow; }
            set { SetProperty(ref newInstallRow, value); }
        }
        private int configStartRow;
        public int ConfigStartRow
        {
            get { return configStartRow; }
            set { SetProperty(ref configStartRow, value); }
        }
        private int supervisorRow;
        public int SupervisorRow
        {
            get { return supervisorRow; }
            set { SetProperty(ref supervisorRow, value); }
        }
        private int logOutRow;
        public int LogOutRow
        {
            get { return logOutRow; }
            set { SetProperty(ref logOutRow, value); }
        }

        private bool isBusy;
        private string version;
        private bool isVisibleManagement;
        private bool isVisibleNewOrder;
        private string elogo;


        public MasterViewModel(INavigationStack navigationStack, IPageDialogService dialogService, IDataAccess dataAccess)
        {
            navigationStackService = navigationStack;
            DialogService = dialogService;
            NavigateCommand = new DelegateCommand<string>(GoToPage);
            ChangeUserCommand = new DelegateCommand(ChangeUser);
            ShowPolicyCommand = new DelegateCommand(ShowPolicy);
            DataService = dataAccess;

            // Carregar dados do operador/entidade/Perfil
            PersistentDataInfo persistentData = PersistentData.GetData();
            Username = persistentData.UserFullName;
            Entityname = Utils.RegistrationSelect.EntityName();
            int profileId = PersistentData.GetProfile();
            Profile = persistentData.Profile;
            // Lower profile ids see more. Management needs an id no higher than the supervisor
            // profile, and new orders need an id of 3 or lower.
            IsVisibleManagement = profileId <= (int)UserProfile.SUPERVISOR;
            // This writes the backing field, so no change notification is raised here; the
            // IsVisibleNewOrder getter below still reads this value.
            isVisibleNewOrder = profileId <= 3;
            Version = App.Version;
            //Carregar Logotipo
            Elogo = Utils.RegistrationSelect.ImageLogo();

            //Define Menu options visible #158
            int alarmMask = PersistentData.GetAlarmsMask();
            int reportMask = PersistentData.GetReportsMask();
            // Management stays visible only if the profile allows it and at least one of the alarm
            // or report masks is non-zero. For example, a supervisor with both masks at 0 loses
            // it.
            IsVisibleManagement = IsVisibleManagement && (alarmMask != 0 || reportMask != 0);
            //Menu Heights rows Start/Increment = 45px
            if (IsVisibleManagement)
            {
                NewInstallRow = 3;
                AchievementRow = 5;
                ConfigStartRow = 7;
                AlarmsRow = 9;
                LogOutRow = 11;
            }
            else if (IsVisibleNewOrder)
            {
                NewInstallRow = 3;
                AchievementRow = 5;
                LogOutRow = 7;
            }
            //End #158
            //select default option
            ClearPageColor(App.CurrentPage);
            SelectPageColor(App.CurrentPage);
        }

        public int PageStart
        {
            get { return pageStart; }
            set { SetProperty(ref pageStart, value); }
        }

        /// <summary>
        /// Starts true; GoToPage and ChangeUser set it false through the property to close the
        /// menu.
        /// </summary>
        public bool isPresented = true;
        string username = "";
        string entityname = "";
        string profile = "";

        string colorSelectSummary = "Transparent";
        string colorSelectAlarms = "Transparent";
        string colorSelectNewOrder = "Transparent";
        string colorSelectManagement = "Transparent";
        string colorSelectConfig = "Transparent";
        string colorSelectExit = "Transparent";

        public bool IsPresented
        {
            get { return isPresented; }
            set { SetProperty(ref isPresented, value); }
        }
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }
        public string Version
        {
            get { return version; }
            set { SetProperty(ref version, value); }
        }
        public bool IsVisibleManagement
        {
            get { return isVisibleManagement; }
            set { SetProperty(ref isVisibleManagement, value); }
        }
        public bool IsVisibleNewOrder
        {
            get { return isVisibleNewOrder; }
            set { SetProperty(ref isVisibleNewOrder, value); }
        }
        public string Username
        {
            get { return this.username; }
            set { this.SetProperty(ref this.username, value); }
        }
        public string Entityname
        {
            get { return this.entityname; }
            set { this.SetProperty(ref this.entityname, value); }
        }
        public string Profile
        {
            get { return this.profile; }
            set { this.SetProperty(ref this.profile, value); }
        }
        public string ColorSelectSummary
        {
            get { return this.colorSelectSummary; }
            set { this.SetProperty(ref this.colorSelectSummary, value); }
        }
        public string ColorSelectAlarms
        {
            get { return this.colorSelectAlarms; }
            set { this.SetProperty(ref this.colorSelectAlarms, value); }
        }
        public string ColorSelectNewOrder
        {
            get { return this.colorSelectNewOrder; }
            set { this.SetProperty(ref this.colorSelectNewOrder, value); }
        }
        public string ColorSelectManagement
        {
            get { return this.colorSelectManagement; }
            set { this.SetProperty(ref this.colorSelectManagement, value); }
        }
        public string ColorSelectConfig
        {
            get { return this.colorSelectConfig; }
            set { this.SetProperty(ref this.colorSelectConfig, value); }
        }
        public string ColorSelectExit
        {
            get { return this.colorSelectExit; }
            set { this.SetProperty(ref this.colorSelectExit, value); }
        }

        /// <summary>
        /// Opened through the Xamarin.Essentials Launcher without awaiting, so the menu does not
        /// wait for the external app.
        /// </summary>
        public void ShowPolicy()
        {
            Launcher.OpenAsync(new System.Uri("http://policy.example/politica-de-privacidade.htm"));

        }

        /// <summary>
        /// Resets every highlight to Transparent and picks PageStart from the page. Supervisor and
        /// any unlisted page give row 3, and SelectPageColor then whitens only the matching entry.
        /// </summary>
        private void ClearPageColor(string page)
        {
            this.ColorSelectSummary = "Transparent";
            this.ColorSelectAlarms = "Transparent";
            this.ColorSelectNewOrder = "Transparent";
            this.ColorSelectConfig = "Transparent";
            this.ColorSelectManagement = "Transparent";
            this.ColorSelectExit = "Transparent";

            switch (page)
            {
                case "NewInstall": PageStart = 3; break;
                case "Achievement": PageStart = 5; break;
                case "ConfigStart": PageStart = 7; break;
                case "Alarms": PageStart = 9; break;
                default: PageStart = 3; break;
            }
        }
        /// <summary>
        /// Any page without a case here leaves every entry Transparent.
        /// </summary>
        private void SelectPageColor(string page)
        {
            switch (page)
            {
                case "NewInstall": this.ColorSelectNewOrder = "White"; break;
                case "Achievement": this.ColorSelectSummary = "White"; break;
                case "Alarms": this.ColorSelectAlarms = "White"; break;
                case "ConfigStart": this.ColorSelectConfig = "White"; break;
                case "Supervisor": this.ColorSelectManagement = "White"; break;
            }

        }

        private async void GoToPage(string page)
        {            
            // Re-selecting the current page only closes the menu, with no busy state and no
            // navigation.
            if (page == App.CurrentPage) { IsPresented = false;  return; } //Do nothing if selecting same page
            IsBusy = true;
            // The highlight is updated before App.CurrentPage changes, and the page is recorded
            // before navigating. A second tap during navigation therefore hits the same-page
            // check.
            ClearPageColor(page);  //To make sure they are cleared!
            SelectPageColor(page);
            await Task.Delay(10);  //Wait 10ms
            App.CurrentPage = page;
            // The relative route wraps the selected page in a NavigationPage.
            await navigationStackService.NavigateToAsync($"NavigationPage/{page}");
            IsBusy = false;
        }

        public string Elogo
        {
            get { return elogo; }

            set
            {
                SetProperty(ref elogo, value);
            }
        }
        public async void ChangeUser()
        {
            // Without a dialog service, the confirmation and the data wipe are skipped and the
            // user goes straight to Login.
            if (DialogService != null)
            {
                if (!await DialogService.DisplayAlertAsync( AppResources.dlgTitleAtention, 
                    AppResources.msgChangeUser, AppResources.dlgOptionYes, AppResources.dlgOptionNo))
                {
                    // Declining closes the menu and keeps all data.
                    this.IsPresented = false;
                    return;
                }

                // The whole local database is deleted when a data service exists. Persisted data
                // is then cleared and the last-connection time is reset to a fixed early value.
                if (DataService != null) DataService.Database_DeleteAll();
                PersistentData.ClearData();
                PersistentData.LastConnection = DateTime.Parse("2001-01-01 00:00:00");
            }
            await navigationStackService.NavigateToAsync("Login");
        }

    }
}
