/*
 * Shows a location on the map each time the view model raises ShowMapEvt. The handler converts the
 * event's coordinates to doubles, adds a pin whose label and address come from the event, and
 * centres the map on it with a 0.3-mile radius.
 */
using static FreezerReader.DataTypes;
using FreezerReader.ViewModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;

namespace FreezerReader.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class GoogleMaps : ContentPage
    {

        public GoogleMaps()
        {
            InitializeComponent();
            // The binding context is read after InitializeComponent, which loads the XAML.
            var vm = this.BindingContext as GoogleMapsViewModel;
            vm.ShowMapEvt += SetMapPosition;
        }

        void SetMapPosition(object sender, MapEventArgs e)
        {
            Position position = new Position((double)e.Latitude, (double)e.Longitude);

            // Pin
            var pin = new Pin
            {
                Type = PinType.Place,
                Position = position,
                Label = e.Label,         // Pin Label
                Address = e.Info,   // Pin Address
            };
            // Pins from earlier events are left on the map.
            LocMap.Pins.Add(pin);

            // Move to Region
            LocMap.MoveToRegion(MapSpan.FromCenterAndRadius(position, Distance.FromMiles(0.3)));
        }
    }
}
