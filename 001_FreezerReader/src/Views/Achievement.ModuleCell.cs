/*
 * Builds, in code, the row cell that the achievement page's module orders list shows for each
 * entry. Each call returns a new cell whose four-column grid holds a type icon with a status
 * badge, location and assigned-name labels, module id and model labels, and a small radial
 * temperature chart. All of these are bound by property name to the row item, and the cell also
 * gets a delete action in its context menu. The delete command comes from the list view's binding
 * context rather than from the row item.
 */
using FreezerReader.Controls;
using Xamarin.Forms;

namespace FreezerReader.Views
{
    /// <summary>
    /// the achievement page
    /// </summary>
    public partial class Achievement : ContentPage
    {
        /// <summary>
        /// Creates the cell shown for each module in the orders list.
        /// </summary>
        /// <returns>The view cell</returns>
        private ViewCell CreateModuleOrderCell()
        {
            var cell = new ViewCell();

            var deleteItem = new MenuItem();
            // The source is ListviewOrdersModule, so the path BindingContext.CommandOrderDelete is
            // resolved on the list view's own binding context, not on the row item the cell is
            // bound to.
            deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.CommandOrderDelete", source: ListviewOrdersModule));
            // The "." binding passes the whole row item as the command parameter, so the delete
            // command receives the entry whose menu was opened.
            deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
            // The menu text is looked up through the translate extension with key lblDelete and
            // assigned once when the cell is built, so it is a fixed string rather than a binding.
            deleteItem.Text = (string)new TranslateExtension { Text = "lblDelete" }.ProvideValue(null);
            cell.ContextActions.Add(deleteItem);

            var grid = new Grid();
            // Column widths are 60, 70, remaining width (star) and 60, holding the icons,
            // location, module id and chart in that order.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });

            // Type and status icons
            var imageStack = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(imageStack, 0);
            var typeImage = new Image
            {
                WidthRequest = 40,
                HeightRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(12, 0, 0, 0)
            };
            typeImage.SetBinding(Image.SourceProperty, new Binding("ImageType"));
            imageStack.Children.Add(typeImage);
            // The margin of -55 pulls the status icon left over the type icon, which takes 12
            // margin plus 40 width. With Start vertical options it sits near the top of that area
            // as a small badge rather than beside it.
            var statusImage = new Image
            {
                WidthRequest = 22,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-55, 7, 0, 0)
            };
            statusImage.SetBinding(Image.SourceProperty, new Binding("ImageStatus"));
            imageStack.Children.Add(statusImage);
            grid.Children.Add(imageStack);

            // Location and assigned name
            var locationStack = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetColumn(locationStack, 1);
            var locationLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 8, 0, 0)
            };
            Grid.SetRow(locationLabel, 0);
            locationLabel.SetBinding(Label.TextProperty, new Binding("LocationId"));
            locationStack.Children.Add(locationLabel);
            var assignedNameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Start,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8),
                FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label))
            };
            Grid.SetRow(assignedNameLabel, 1);
            assignedNameLabel.SetBinding(Label.TextProperty, new Binding("AssignedName"));
            locationStack.Children.Add(assignedNameLabel);
            grid.Children.Add(locationStack);

            // Module id and model
            var moduleStack = new StackLayout { Orientation = StackOrientation.Vertical };
            Grid.SetColumn(moduleStack, 2);
            var moduleIdLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, 8, 0, 0),
                FontAttributes = FontAttributes.Bold,
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(moduleIdLabel, 0);
            moduleIdLabel.SetBinding(Label.TextProperty, new Binding("ModuleId"));
            moduleStack.Children.Add(moduleIdLabel);
            var modelLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Padding = new Thickness(0, -2, 0, -2),
                FontAttributes = FontAttributes.None,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetRow(modelLabel, 1);
            modelLabel.SetBinding(Label.TextProperty, new Binding("Model"));
            moduleStack.Children.Add(modelLabel);
            grid.Children.Add(moduleStack);

            // Temperature chart
            var chartStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(-5, -2, 0, 0)
            };
            Grid.SetColumn(chartStack, 3);
            // The chart is fed four bound values from the row item: the chart image, the
            // temperature, DotDecimal and Signal.
            var chart = new RadialChartTemperatureSmall
            {
                HeightRequest = 80,
                WidthRequest = 80
            };
            chart.SetBinding(RadialChartTemperatureSmall.RadialChartProperty, new Binding("ImageChart"));
            chart.SetBinding(RadialChartTemperatureSmall.TemperatureProperty, new Binding("Temperature"));
            chart.SetBinding(RadialChartTemperatureSmall.DotDecimalProperty, new Binding("DotDecimal"));
            chart.SetBinding(RadialChartTemperatureSmall.SignalProperty, new Binding("Signal"));
            // The unit is set directly, not bound, so every row's chart shows the same unit.
            chart.Unit = "C";
            chartStack.Children.Add(chart);
            grid.Children.Add(chartStack);

            // The grid becomes the cell's view. When the list sets the cell's binding context to a
            // row item, that context flows down to every child, which is how the relative bindings
            // above resolve.
            cell.View = grid;
            return cell;
        }
    }
}
