/*
 * A popup page whose layout comes from XAML compiled at build time.
 */
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmsPage : PopupPage
    {
        public AlarmsPage()
        {
            // Builds the controls declared in the XAML; without this call the popup shows nothing.
            InitializeComponent();
        }
    }
}
