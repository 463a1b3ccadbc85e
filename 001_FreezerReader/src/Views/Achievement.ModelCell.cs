/*
 * Builds one row of the orders list in code, as a ViewCell with a delete context action and a
 * four-column grid whose images, labels and small radial temperature chart each bind to a property
 * of the row's item. The delete action binds to a command on the BindingContext of
 * ListviewOrdersModule, so that list must already be set when this method runs.
 */
using Xamarin.Forms;
using FreezerReader.Controls;

namespace FreezerReader.Views
{
    public partial class Achievement : ContentPage
    {
        internal object CreateModelOrderCell()
        {
            var viewCell = new ViewCell();

            var deleteItem = new MenuItem();
            // The row's own BindingContext is the row item, so the command is reached through the
            // list's BindingContext instead; the source object is captured when this line runs,
            // not when the menu is shown.
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.CommandOrderDelete", source: ListviewOrdersModule));
            // A path of "." passes the whole row item as the command parameter, so the delete
            // command receives the order itself.
            deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            // The caption is looked up by key through TranslateExtension, called directly with a
            // null service provider rather than from XAML.
            deleteItem.Text = (string)new TranslateExtension { Text = "lblDelete" }.ProvideValue(null);
            viewCell.ContextActions.Add(deleteItem);

            var grid = new Grid();
            // Three columns are fixed and the third takes what is left: on a 400-unit row, 400 -
            // 60 - 70 - 80 gives the model column 190, less any column spacing.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

            var imageLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(imageLayout, 0);
            var imageType = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(20, 0, 0, 0)
            };
            imageType.SetBinding(Image.SourceProperty, new Binding("ImageType"));
            imageLayout.Children.Add(imageType);
            // The status image follows the type image in the horizontal stack, and its -55 left
            // margin pulls it back over the type icon, near the top because of the 7 top margin
            // and Start alignment.
            var imageStatus = new Image
            {
                WidthRequest = 22,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-55, 7, 0, 0)
            };
            imageStatus.SetBinding(Image.SourceProperty, new Binding("ImageStatus"));
            imageLayout.Children.Add(imageStatus);
            grid.Children.Add(imageLayout);

            var locationLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetColumn(locationLayout, 1);
            var locationLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0)
            };
            Grid.SetRow(locationLabel, 0);
            locationLabel.SetBinding(Label.TextProperty, new Binding("LocationId"));
            locationLayout.Children.Add(locationLabel);
            // The assigned name sits under the location id in the Micro font size, with the bottom
            // margin keeping the pair off the row edge.
            var assignedLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            Grid.SetRow(assignedLabel, 1);
            assignedLabel.SetBinding(Label.TextProperty, new Binding("AssignedName"));
            locationLayout.Children.Add(assignedLabel);
            grid.Children.Add(locationLayout);

            var modelLayout = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetColumn(modelLayout, 2);
            var modelLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(4, 8, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(modelLabel, 0);
            modelLabel.SetBinding(Label.TextProperty, new Binding("Model"));
            modelLayout.Children.Add(modelLabel);
            // The negative vertical padding pulls the date label closer to the bold model label
            // above it.
            var dateLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(4, -2, 0, -2),
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(dateLabel, 1);
            dateLabel.SetBinding(Label.TextProperty, new Binding("Date"));
            modelLayout.Children.Add(dateLabel);
            grid.Children.Add(modelLayout);

            var chartLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(4, -2, 0, 0)
            };
            Grid.SetColumn(chartLayout, 3);
            var radialChart = new RadialChartTemperatureSmall
            {
                HeightRequest = 80,
                WidthRequest = 80
            };
            // The chart gets four values from the row item: image, temperature, decimal dot and
            // signal.
            radialChart.SetBinding(RadialChartTemperatureSmall.RadialChartProperty, new Binding("ImageChart"));
            radialChart.SetBinding(RadialChartTemperatureSmall.TemperatureProperty, new Binding("Temperature"));
            radialChart.SetBinding(RadialChartTemperatureSmall.DotDecimalProperty, new Binding("DotDecimal"));
            radialChart.SetBinding(RadialChartTemperatureSmall.SignalProperty, new Binding("Signal"));
            // The unit is fixed to "C" for every row, not bound to the item.
            radialChart.Unit = "C";
            chartLayout.Children.Add(radialChart);
            grid.Children.Add(chartLayout);

            // The grid becomes the cell's only view, and the new cell is returned ready for the
            // list to bind an item to it.
            viewCell.View = grid;
            return viewCell;
        }
    }
}
