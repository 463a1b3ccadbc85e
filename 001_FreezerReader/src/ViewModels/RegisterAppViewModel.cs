/*
 * Registers the app with a code that is typed in or scanned. Scanning navigates to the barcode
 * page with Property "reg_code". That page returns the scanned text as Value, and Initialize
 * copies it into RegisterCode. Register validates the code and extracts an id. It stores the id in
 * PersistentData and App.RegisteredEntity, then goes to Login.
 */
using FreezerReader.Utils;
using Prism.Commands;
using System;
using Xamarin.Forms;
using FreezerReader.Resx;

namespace FreezerReader.ViewModels
{
    public class RegisterAppViewModel : ViewModelBase
    {
        public DelegateCommand ScanQrCommand { get; private set; }
        public DelegateCommand RegisterCommand { get; private set; }

        private string registerCode = string.Empty;

        /// <summary>
        /// Only navigation is supplied, so the base class gets no aggregator and
        /// syncSubscriptionToken stays null.
        /// </summary>
        public RegisterAppViewModel(INavigationStack navigationService) : base(navigationService, null, null,null, null)
        {
            RegisterCommand = new DelegateCommand(Register);
            ScanQrCommand = new DelegateCommand(ScanQrCode);
            NavigationService.InitStackNavigation("RegisterApp");
        }

        private async void ScanQrCode()
        {
            var navParams = new Prism.Navigation.NavigationParameters();
            navParams.Add("Property", "reg_code");
            // OrderId 0 is sent because the scanner passes OrderId back when it returns.
            navParams.Add("OrderId", 0);
            await NavigationService.NavigateToAsync("ScanBarCode", navParams);
        }

        private async void Register()
        {
            if (string.IsNullOrEmpty(RegisterCode))
            {
                ShowFlashMessage(AppResources.flashRegisterAppCodeFill, false);
                return;
            }
            // GetRegitrationId returns 0 for any malformed code, so values of 0 or below are
            // reported as invalid.
            int regisId = GetRegitrationId(RegisterCode);
            if (regisId <= 0)
            {
                ShowFlashMessage(AppResources.flashRegisterAppCodeInvalid, false);
                return;
            }
            PersistentData.RegistrationId = regisId;
            App.RegisteredEntity = regisId;
            ServiceUnsubscribe(syncSubscriptionToken, null);
            await NavigationService.NavigateToAsync("Login", null);
        }

        public string RegisterCode
        {
            get => registerCode;
            set => SetProperty(ref registerCode, value);
        }

        public override void Initialize(Prism.Navigation.INavigationParameters parameters)
        {
            // Both keys must be present, which only happens when the scanner returns a result.
            if (parameters.ContainsKey("Property") && parameters.ContainsKey("Value"))
            {
                RegisterCode = parameters.GetValue<string>("Value");
            }
        }

        /// <summary>
        /// The code must be Base64 that decodes to exactly 15 bytes. Bytes 11 to 14 hold a
        /// little-endian CRC32 of bytes 0 to 10, and any mismatch gives 0. The id is built from
        /// three XORed byte pairs into 24 bits, so it is never negative.
        /// </summary>
        private int GetRegitrationId(string registerCode)
        {
            byte[] bytesCode;
            try
            {
                bytesCode = Convert.FromBase64String(registerCode);
            }
            catch
            {
                return 0;
            }
            if (bytesCode == null || bytesCode.Length != 15)
            {
                return 0;
            }
            int crcCode = bytesCode[11] + (bytesCode[12] << 8) + (bytesCode[13] << 16) + (bytesCode[14] << 24);
            int crcValue = Crc32.Compute(bytesCode, 0, 11);
            if (crcCode != crcValue)
            {
                return 0;
            }
            // load reg_id
            return (bytesCode[5] ^ bytesCode[4]) + ((bytesCode[6] ^ bytesCode[3]) << 8) + ((bytesCode[7] ^ bytesCode[2]) << 16);
        }
    }
}
