/*
 * Alarms page. Its list builds each row from the shared alarm-details cell and adds two labels,
 * the alarm's location and name, bound to LocationId and AlarmName.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Alarms : ContentPage
    {
        public Alarms()
        {
            InitializeComponent();
            // The factory runs once for each cell the list creates, so no view is shared between
            // rows.
            alarmsList.ItemTemplate = new DataTemplate(CreateAlarmRow);
        }

        /// <summary>
        /// The alarm cell, with the alarm's location and name beside its icons
        /// </summary>
        private static object CreateAlarmRow()
        {
            var cell = AlarmDetails.CreateAlarmCell();
            var grid = (Grid)cell.View;
            var location = new Label { FontAttributes = FontAttributes.Bold, Margin = new Thickness(10, 2, 0, 0) };
            location.SetBinding(Label.TextProperty, "LocationId");
            // Neither label sets a column, so both land in column 0, with location in row 0 and
            // name in row 1, the same column as the icons. Inserting them at the start of Children
            // draws them first, and the icons, added later, draw over them.
            grid.Children.Insert(0, location);
            var name = new Label { FontSize = 12, Margin = new Thickness(10, -2, 0, 0) };
            Grid.SetRow(name, 1);
            name.SetBinding(Label.TextProperty, "AlarmName");
            grid.Children.Insert(1, name);
            return cell;
        }
    }
}
