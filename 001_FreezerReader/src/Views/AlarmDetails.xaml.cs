/*
 * Code-behind for a page whose content and layout come entirely from its compiled XAML markup.
 */
using FreezerReader.Models;
using Xamarin.Essentials;
using FreezerReader.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlarmDetails : ContentPage
    {
        public AlarmDetails()
        {
            // Builds the page's elements from the markup; named elements stay null until this call
            // runs.
            InitializeComponent();
        }
    }
}
