/*
 * Loads the XAML, which creates alarmsList, and then has each of its rows built by
 * CreateAlarmCell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    public partial class Configurations : ContentPage
    {
        public Configurations()
        {
            InitializeComponent();
            alarmsList.ItemTemplate = new DataTemplate(CreateAlarmCell);
        }
    }
}
