/*
 * Popup page, built from its XAML markup, that closes itself when its button is clicked by popping
 * the top popup off the shared popup stack.
 */
using Rg.Plugins.Popup.Pages;
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsExplanation : Rg.Plugins.Popup.Pages.PopupPage
    {
        public AlarmsExplanation()
        {
            InitializeComponent();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so the handler returns before the close animation finishes.
            Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync();
        }
    }
}
