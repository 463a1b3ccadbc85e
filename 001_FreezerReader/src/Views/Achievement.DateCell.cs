/*
 * Builds, in code, the row cell that the Achievement page's order list shows for each order item.
 * The cell has a delete context action and a four-column grid: a type icon with a status badge
 * over it, the location and assigned name, the date and module, and a small radial temperature
 * chart. Each visual is bound to a property of the row's item. The delete command comes from the
 * list named ListviewOrdersModule rather than from the item.
 */
namespace FreezerReader.Views {
    using System.Linq;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;
    using Xamarin.Forms.Xaml;
    using FreezerReader.Controls;

    public partial class Achievement : ContentPage {

        private sealed partial class DateOrderTemplate : OrderTemplate {

            /// <summary>
            /// Creates a new, unshared cell on each call, so it can be used as the factory for a
            /// DataTemplate where every row needs its own view tree.
            /// </summary>
            internal object LoadDataTemplate() {
                var cell = new ViewCell();
                // Gives the cell a name scope of its own, so names inside a row stay separate from
                // the page's names.
                NameScope.SetNameScope(cell, new NameScope());

                // Takes the first Achievement found in parentValues. If there is none, page and
                // ordersList are both null and the delete binding below has no source.
                var page = parentValues.OfType<Achievement>().FirstOrDefault();
                var ordersList = page?.FindByName<object>("ListviewOrdersModule");

                var deleteItem = new MenuItem();
                // The row's BindingContext is the order item, so the command is taken from the
                // list's BindingContext through an explicit source, not from the item.
                deleteItem.SetBinding(MenuItem.CommandProperty, new Binding("BindingContext.CommandOrderDelete", source: ordersList));
                // A path of "." passes the whole row item to the delete command as its parameter.
                deleteItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                // Resolves the localized text once, when the cell is built. It is a plain
                // assignment, not a binding, so it will not follow a later change of language.
                deleteItem.Text = (string)new TranslateExtension { Text = "lblDelete" }.ProvideValue(null);
                cell.ContextActions.Add(deleteItem);

                var grid = new Grid();
                // Three fixed columns use 60 + 70 + 80 = 210 units, and the star column takes the
                // rest. For example, a 360-wide row leaves 150 for the date column.
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });

                var iconStack = new StackLayout();
                iconStack.SetValue(Grid.ColumnProperty, 0);
                iconStack.Orientation = StackOrientation.Horizontal;

                var typeImage = new Image();
                typeImage.SetBinding(Image.SourceProperty, new Binding("ImageType"));
                typeImage.WidthRequest = 40d;
                typeImage.HeightRequest = 40d;
                typeImage.VerticalOptions = LayoutOptions.Center;
                typeImage.Margin = new Thickness(20d, 0d, 0d, 0d);
                iconStack.Children.Add(typeImage);

                var statusImage = new Image();
                statusImage.SetBinding(Image.SourceProperty, new Binding("ImageStatus"));
                statusImage.WidthRequest = 22d;
                statusImage.HeightRequest = 20d;
                statusImage.VerticalOptions = LayoutOptions.Start;
                // The type image ends 60 units in (a 20 margin plus a 40 width). The -55 left
                // margin pulls the status badge back over that icon, and the top margin of 7 sets
                // it near the icon's top edge.
                statusImage.Margin = new Thickness(-55d, 7d, 0d, 0d);
                iconStack.Children.Add(statusImage);
                grid.Children.Add(iconStack);

                var locationStack = new StackLayout();
                locationStack.SetValue(Grid.ColumnProperty, 1);
                locationStack.Orientation = StackOrientation.Vertical;

                var locationLabel = new Label();
                locationLabel.SetValue(Grid.RowProperty, 0);
                locationLabel.SetBinding(Label.TextProperty, new Binding("LocationId"));
                locationLabel.SetValue(Label.YAlignProperty, TextAlignment.Start);
                locationLabel.SetValue(Label.XAlignProperty, TextAlignment.Center);
                locationLabel.Margin = new Thickness(0d, 8d, 0d, 0d);
                locationStack.Children.Add(locationLabel);

                var assignedLabel = new Label();
                assignedLabel.SetValue(Grid.RowProperty, 1);
                assignedLabel.SetBinding(Label.TextProperty, new Binding("AssignedName"));
                assignedLabel.SetValue(Label.YAlignProperty, TextAlignment.Start);
                assignedLabel.SetValue(Label.XAlignProperty, TextAlignment.Center);
                assignedLabel.Margin = new Thickness(0d, 0d, 0d, 8d);
                // A micro font keeps the assigned name visually secondary to the location above
                // it.
                assignedLabel.FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label));
                locationStack.Children.Add(assignedLabel);
                grid.Children.Add(locationStack);

                var dateStack = new StackLayout();
                dateStack.SetValue(Grid.ColumnProperty, 2);
                dateStack.Orientation = StackOrientation.Vertical;

                var dateLabel = new Label();
                dateLabel.SetValue(Grid.RowProperty, 0);
                dateLabel.SetBinding(Label.TextProperty, new Binding("Date"));
                dateLabel.SetValue(Label.YAlignProperty, TextAlignment.Center);
                dateLabel.Padding = new Thickness(4d, 8d, 0d, 0d);
                dateLabel.FontAttributes = FontAttributes.Bold;
                // The date is the main text of the row, so it is bold and uses the subtitle size.
                // The module label below it uses the smaller size.
                dateLabel.FontSize = Device.GetNamedSize(NamedSize.Subtitle, typeof(Label));
                dateLabel.VerticalOptions = LayoutOptions.Center;
                dateStack.Children.Add(dateLabel);

                var moduleLabel = new Label();
                moduleLabel.SetValue(Grid.RowProperty, 1);
                moduleLabel.SetBinding(Label.TextProperty, new Binding("ModuleId"));
                moduleLabel.SetValue(Label.YAlignProperty, TextAlignment.Center);
                // Negative vertical padding tightens the gap between the module text and the date
                // label.
                moduleLabel.Padding = new Thickness(4d, -2d, 0d, -2d);
                moduleLabel.FontAttributes = FontAttributes.None;
                moduleLabel.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
                moduleLabel.VerticalOptions = LayoutOptions.Center;
                dateStack.Children.Add(moduleLabel);
                grid.Children.Add(dateStack);

                var chartStack = new StackLayout();
                chartStack.SetValue(Grid.ColumnProperty, 3);
                chartStack.Orientation = StackOrientation.Horizontal;
                chartStack.Padding = new Thickness(4d, -2d, 0d, 0d);

                var chart = new RadialChartTemperatureSmall();
                chart.HeightRequest = 80d;
                chart.WidthRequest = 80d;
                // All four chart inputs (chart image, temperature, decimal setting and signal)
                // come from the row item, so the chart redraws whenever those bound values change.
                chart.SetBinding(RadialChartTemperatureSmall.RadialChartProperty, new Binding("ImageChart"));
                chart.SetBinding(RadialChartTemperatureSmall.TemperatureProperty, new Binding("Temperature"));
                chart.SetBinding(RadialChartTemperatureSmall.DotDecimalProperty, new Binding("DotDecimal"));
                chart.SetBinding(RadialChartTemperatureSmall.SignalProperty, new Binding("Signal"));
                // The unit is fixed here rather than bound, so every row shows Celsius.
                chart.Unit = "C";
                chartStack.Children.Add(chart);
                grid.Children.Add(chartStack);

                // The grid becomes the cell's single view. The cell is returned as object to match
                // what a DataTemplate factory expects.
                cell.View = grid;
                return cell;
            }
        }
    }
}
