/*
 * Backs the login page. It collects the user and password and logs in against the server through
 * the login model. On success it clears local models, synchronises with the server and moves to
 * the new-install page. Register instead resets the app after confirmation, wiping local models
 * and persisted data and navigating to the registration page. The entity logo is refreshed each
 * time the page is navigated to.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Prism.Services;
using Prism.Events;
using FreezerReader.Models;
using FreezerReader.Utils;
using FreezerReader.Communications;

namespace FreezerReader.ViewModels
{
    public class LoginViewModel : ViewModelBase
    {
        private readonly ILoginModel loginService;

        #region DelegateCommands
        public DelegateCommand LoginCommand { get; private set; }
        public DelegateCommand RegisterCommand { get; private set; }
        #endregion

        private string entityLogo = string.Empty;
        private string user = string.Empty;
        private string password = string.Empty;

        public LoginViewModel(INavigationStack navigationService, IPageDialogService dialogService, ILoginModel loginModel, 
            IDataAccess dataAccess, IServerSynch synchService)
        : base(navigationService, dialogService, dataAccess, synchService, null)
        {
            //base properties
            Title = "Login";
            loginService = loginModel;

            IsBusy = false;
            LoginCommand = new DelegateCommand(Login);
            RegisterCommand = new DelegateCommand(Register);
        }
        public string EntityLogo
        {
            get { return entityLogo; }
            set { this.SetProperty(ref entityLogo, value); }
        }

        public string User
        {
            get { return user; }
            set { this.SetProperty(ref user, value); }
        }
        public string Password
        {
            get { return password; }
            set { this.SetProperty(ref password, value); }
        }

        public string Version
        {
            get
            {
                return App.Version;
            }
        }


        async void Register()
        {
            // Declining the confirmation returns before anything is changed and before IsBusy is
            // set.
            if (!await DialogService.DisplayAlertAsync(Resx.AppResources.dlgTitleAtention,
                Resx.AppResources.msgResetApplication, Resx.AppResources.dlgOptionYes, Resx.AppResources.dlgOptionNo))
            {
                return;
            }
            IsBusy = true;
            loginService.DeleteLocalModels();
            // The registration id is zeroed and both connection timestamps are set to a fixed
            // early value before the remaining persisted data is cleared.
            PersistentData.RegistrationId = 0;
            PersistentData.LastConnection = DateTime.Parse("2001-01-01 00:00:00");
            PersistentData.LastConnError = DateTime.Parse("2001-01-01 00:00:00");
            PersistentData.ClearData();
            ServiceUnsubscribe(syncSubscriptionToken);
            await NavigationService.NavigateToAsync("/RegisterApp");
            IsBusy = false;
        }

        async void Login()
        {
            // A user or password that is empty or only whitespace shows the flash message without
            // calling the server.
            if (!CanLogin())
            {
                ShowFlashMessage(Resx.AppResources.flashLoginInvalid, true);
                return;
            }
            //Attemp to login on server
            IsBusy = true;
            var retCode = await loginService.ExecLoginAsync(User, Password);
            if (retCode == DataTypes.ErrorCode.E_OK )
            {
                //Delete tables to make sure all will be synched, no dependencies of old records
                loginService.DeleteLocalModels();
                // Local models are deleted first and the sync is awaited, so the next page starts
                // from freshly synchronised data.
                await SynchService.SynchWithServerAsync(SyncOrigin.ViewModel);
                ServiceUnsubscribe(syncSubscriptionToken);
                // The assignment expression records NewInstall as the current page for the menu
                // and also yields the route to navigate to.
                await NavigationService.NavigateToAsync(App.CurrentPage = "NewInstall");
                IsBusy = false;
            }
            else
            {
                IsBusy = false;
                // IsBusy is cleared before the alert. An invalid-token code shows the HTTP error
                // message; any other failure code shows the login error message.
                ShowErrorAlert(retCode == DataTypes.ErrorCode.E_TOKEN_INVALID ? Resx.AppResources.msgErrHttp : Resx.AppResources.msgErrLogin);

            }
        }
        private bool CanLogin()
        {
            return !string.IsNullOrWhiteSpace(User) &&
                !string.IsNullOrWhiteSpace(Password);
        }
        public override void OnNavigatedTo(INavigationParameters parameters)
        {
            EntityLogo = RegistrationSelect.ImageLogo();
        }
    }
}
