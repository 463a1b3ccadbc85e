/*
 * Opens the GoogleMaps page for an order or for a device's location. The caller's onError gets the
 * maps error message when there is nothing to show, and no navigation happens.
 */
using System;
using System.Threading.Tasks;
using FreezerReader.Resx;
using Prism.Navigation;
using static FreezerReader.DataTypes;

namespace FreezerReader.Utils
{
    // Shows an order's or a location's place on the GoogleMaps page
    public class ShowLocation
    {
        public async Task ShowMapAsync(INavigationStack navigationService, Action<string> onError, int orderId)
        {
            // The order is looked up in the local database, so an order that has never been stored
            // locally shows the error. The page itself receives only the id.
            if (new DataAccess().Orders_Get(orderId) == null)
            {
                onError?.Invoke(AppResources.msgErrMaps);
                return;
            }
            await navigationService.NavigateToAsync("GoogleMaps", new NavigationParameters { { "OrderId", orderId } });
        }

        public async Task ShowMapAsync(INavigationStack navigationService, Action<string> onError, LocationsDevice local)
        {
            if (local == null)
            {
                onError?.Invoke(AppResources.msgErrMaps);
                return;
            }
            // The device is wrapped in a LocationsInfoResponse, so the map page receives the same
            // type it gets for a location search.
            await navigationService.NavigateToAsync("GoogleMaps", new NavigationParameters { { "LocAddress", new LocationsInfoResponse { Local = local } } });
        }
    }
}
