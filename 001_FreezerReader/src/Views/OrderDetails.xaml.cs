/*
 * A Xamarin.Forms page whose content is defined in its XAML file.
 */
using Xamarin.Forms;

namespace FreezerReader.Views
{
    public partial class OrderDetails : ContentPage
    {
        public OrderDetails()
        {
            // Builds the XAML-defined controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
