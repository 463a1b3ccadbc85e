/*
 * Supports creating install and reading orders. It looks up a location locally before asking the
 * server, lists the order types, and creates an order for a location or reuses an existing one.
 */
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace FreezerReader.Models
{
    public class OrderTypeItem
    {
        public string desc;
        public int    id;
    }

    static class OrderTypeData
    {
        /// <summary>
        /// Built once when first needed, so the labels keep the resource text of the language
        /// active at that moment. OrderTypes returns this same list every time.
        /// </summary>
        internal static readonly List<OrderTypeItem> TypeNames = new List<OrderTypeItem>
        {
            new OrderTypeItem { desc = Resx.AppResources.lblInstall, id = (int)OrdersType.Install },
            new OrderTypeItem { desc = Resx.AppResources.lblReading, id = (int)OrdersType.Read },
        };
    }

    public class NewInstallModel : INewInstallModel
    {
        private readonly IDataAccess dataService;

        public NewInstallModel(IDataAccess dataAccess)
        {
            dataService = dataAccess;
        }

        /// <summary>
        /// A local E_OK hit is returned without a network call. Otherwise the server reply is
        /// returned as is, which may be null or carry an error code.
        /// </summary>
        public async Task<LocationsInfoResponse> SearchLocationAsync(long locationId, string moduleId)
        {
            LocationsInfoResponse response = dataService.Locations_Find(locationId, moduleId);

            if (response != null && response.result == ErrorCode.E_OK)
                return response;

            response = await ExecRestRequest.ExecAsync(
                 () =>
                 {
                     return RestRequests.DeleteGet<LocationsInfoResponse>(RestCommands.LocationsInfo,
                                                                          PersistentData.GetToken(), locationId.ToString(), moduleId);
                 });

            return response;
        }

        public List<OrderTypeItem> OrderTypes
        {
            get { return OrderTypeData.TypeNames; }
        }

        /// <summary>
        /// Returns a message when an order of this type is already being verified for the location;
        /// otherwise sets order.OrderId and returns null. A status at or below Pending reuses the
        /// existing order id. With no existing order, the lifted comparison against null is false,
        /// so a new order is created, just as for any higher status.
        /// </summary>
        public string CreateNewOrder(OrdersConfigLocal order)
        {
            OrdersConfigLocal locationStatus = dataService.Orders_GetStatus(order.TypeId, order.LocationId);

            if (locationStatus?.StatusId == (int)OrdersStatus.Verifying)
            {
                return Resx.AppResources.flashOrderAlreadyExist;
            }

            if (locationStatus?.StatusId <= (int)OrdersStatus.Pending)
            {
                order.OrderId = locationStatus.OrderId;
            }
            else
            {
                order.OrderId = dataService.Orders_CreateNew(order);
            }

            return null;
        }
    }

    public class LastReading
    {
        public decimal? value;
        public DateTime date;
        public decimal? sensor;
    }
}
