/*
 * Code-behind for a Xamarin.Forms page that loads its compiled XAML and forwards list taps.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InstallPhotos : ContentPage
    {
        public InstallPhotos()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Items that are not a TapImage are ignored, and the command runs with a null parameter.
        /// </summary>
        private void Photo_Tapped(object sender, ItemTappedEventArgs e)
        {
            (e.Item as TapImage)?.TapCommand.Execute(null);
        }
    }
}
