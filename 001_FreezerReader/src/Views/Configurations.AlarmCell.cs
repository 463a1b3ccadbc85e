/*
 * Builds, in code rather than XAML, the row shown for each alarm in the alarm list. Each row is a
 * three-column grid: state icons on the left, the alarm name in the middle, and priority and
 * repeat icons on the right. Every image and the label bind by property name to the row's item.
 * Negative margins pull the second image in each column leftward so it sits over the first one.
 * Configurations' constructor passes this method to a DataTemplate, which calls it once per cell.
 */
using FreezerReader.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Configurations : ContentPage
    {
        private static ViewCell CreateAlarmCell()
        {
            var grid = new Grid();
            // The outer columns have fixed widths of 80 and 55, and the star column gives the name
            // whatever width is left.
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(55) });

            var stateLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(stateLayout, 0);

            var stateImage = new Image
            {
                WidthRequest = 36,
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(16, 4, 0, 0)
            };
            // Binding paths are plain strings, so a renamed item property is not caught when the
            // code compiles.
            stateImage.SetBinding(Image.SourceProperty, "ImageState");
            stateLayout.Children.Add(stateImage);

            var pendingImage = new Image
            {
                WidthRequest = 22,
                HeightRequest = 20,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-50, 5, 0, 0)
            };
            pendingImage.SetBinding(Image.SourceProperty, "ImagePending");
            stateLayout.Children.Add(pendingImage);
            grid.Children.Add(stateLayout);

            var nameLabel = new Label
            {
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(-15, 0, 0, 0)
            };
            Grid.SetColumn(nameLabel, 1);
            nameLabel.SetBinding(Label.TextProperty, "AlarmName");
            grid.Children.Add(nameLabel);

            var flagsLayout = new StackLayout { Orientation = StackOrientation.Horizontal };
            Grid.SetColumn(flagsLayout, 2);

            var priorityImage = new Image
            {
                WidthRequest = 36,
                HeightRequest = 36,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Margin = new Thickness(-10, 4, 0, 0)
            };
            priorityImage.SetBinding(Image.SourceProperty, "ImagePriority");
            flagsLayout.Children.Add(priorityImage);

            var repeatedImage = new Image
            {
                WidthRequest = 24,
                HeightRequest = 24,
                VerticalOptions = LayoutOptions.Start,
                Margin = new Thickness(-52, 5, 0, 0)
            };
            repeatedImage.SetBinding(Image.SourceProperty, "ImageRepeated");
            flagsLayout.Children.Add(repeatedImage);
            grid.Children.Add(flagsLayout);

            // Each call returns a new grid and cell, so rows never share views.
            return new ViewCell { View = grid };
        }
    }
}
