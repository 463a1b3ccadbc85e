/*
 * Popup page built from compiled XAML, whose button closes it through the shared popup navigation
 * service.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ColorsExplanation : PopupPage
    {
        public ColorsExplanation()
        {
            InitializeComponent();
        }

        private void Button_Clicked(object sender, EventArgs e)
        {
            // Pops whichever popup is topmost, with animation, so this closes this page only while
            // it is on top.
            PopupNavigation.Instance.PopAsync(true);
        }
    }
}
