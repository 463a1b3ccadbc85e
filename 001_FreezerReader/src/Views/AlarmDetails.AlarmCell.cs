/*
 * Builds the alarm list cell in code so that the Alarms page can reuse it and add its own labels.
 * Column 0 (60 px) holds the alarm icon with a small status icon over its corner, across both
 * rows. The module id and the date share row 0, and the notes span both star columns on row 1.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    public partial class AlarmDetails : ContentPage
    {
        internal static ViewCell CreateAlarmCell()
        {
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(60) },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Star }
                },
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Star },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            // A horizontal stack, so the status icon is placed after the alarm icon and then
            // pulled back over it by a negative margin.
            var icons = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(icons, 0);
            Grid.SetRowSpan(icons, 2);

            var alarmImage = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                Margin = new Thickness(18, 0, 0, 0)
            };
            alarmImage.SetBinding(Image.SourceProperty, "AlarmImage");
            icons.Children.Add(alarmImage);

            var statusImage = new Image
            {
                WidthRequest = 20,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-56, 0, 0, 0)
            };
            statusImage.SetBinding(Image.SourceProperty, "AlarmStatus");
            icons.Children.Add(statusImage);
            grid.Children.Add(icons);

            var moduleLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                Margin = new Thickness(10, 2, 0, 0)
            };
            Grid.SetColumn(moduleLabel, 1);
            Grid.SetRow(moduleLabel, 0);
            moduleLabel.SetBinding(Label.TextProperty, "ModuleId");
            grid.Children.Add(moduleLabel);

            var dateLabel = new Label
            {
                FontAttributes = FontAttributes.Bold,
                FontSize = 12,
                Margin = new Thickness(0, 5, 20, 0),
                HorizontalTextAlignment = TextAlignment.End
            };
            Grid.SetColumn(dateLabel, 2);
            Grid.SetRow(dateLabel, 0);
            // Shows the date as, for example, 2021/03/05 14:07:09; the text colour follows the
            // alarm through AlarmColor.
            dateLabel.SetBinding(Label.TextProperty, "Date", stringFormat: "{0:yyyy/MM/dd HH:mm:ss}");
            dateLabel.SetBinding(Label.TextColorProperty, "AlarmColor");
            grid.Children.Add(dateLabel);

            var notesLabel = new Label
            {
                FontAttributes = FontAttributes.Italic,
                FontSize = 14,
                Margin = new Thickness(10, -2, 0, 0)
            };
            Grid.SetColumn(notesLabel, 1);
            Grid.SetRow(notesLabel, 1);
            // The notes span both star columns, so long text uses the date column's width as well.
            Grid.SetColumnSpan(notesLabel, 2);
            notesLabel.SetBinding(Label.TextProperty, "Notes");
            grid.Children.Add(notesLabel);

            return new ViewCell { View = grid };
        }
    }
}
