/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfigStart : ContentPage
    {
        public ConfigStart()
        {
            // Builds the XAML-declared controls; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
