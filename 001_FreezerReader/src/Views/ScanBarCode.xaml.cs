/*
 * Code-behind for a barcode-scanning page whose button handler switches the scanner view's torch.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Net.Mobile.Forms;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ScanBarCode : ContentPage
    {
        public ScanBarCode()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Negates the current IsTorchOn value, so each click turns the torch on if off, and off if
        /// on.
        /// </summary>
        void Handle_FlashButtonClicked(object sender, EventArgs e) => scanView.IsTorchOn = !scanView.IsTorchOn;
    }
}
