using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using FreezerReader.Model;
using FreezerReader.ViewModels;

namespace FreezerReader.Views
{
    public partial class AlarmDetails : ContentPage
    {
        public AlarmDetails()
        {
            InitializeComponent();
        }
    }
}
