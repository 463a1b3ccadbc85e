/*
 * Contract of the orders model: it loads orders from the server or the local database, their
 * photos and readings. It saves or deletes an order, builds the list rows and the sensor radial
 * chart, and starts a synchronization.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;
using Microcharts;
using Plugin.Media.Abstractions;

namespace FreezerReader.Models
{
    public interface IOrdersModel
    {
        /// <summary>
        /// The source defaults to the server, and isForced is passed along as a request for a
        /// forced refresh.
        /// </summary>
        Task<List<OrdersConfigLocal>> GetOrdersAsync(GetOrdersMode mode, GetOrdersSource source = GetOrdersSource.FromServer, bool isForced = false);
        Task<OrdersConfigLocal> GetOrderAsync(int orderId);
        Task<List<TapImage>> LoadPhotosAsync(int orderId, IProgress<int> progress);
        Task<MediaFile> TakePhotoAsync(Action<string> ShowErrorAlert = null);
        Task<bool> SynchWithServer();
        Task<ErrorCode> SaveDetailsAsync(OrdersInfo data, List<TapImage> photos, bool isSuspended, Action<string> ShowErrorAlert);
        int GetDecimalPlaces(int modelId);
        List<DisplayWorkOrder> GetDisplayListOrders(List<OrdersConfigLocal> orders);
        /// <summary>
        /// value and limit are the sensor reading and its limit, drawn from the start angle at the
        /// given scale.
        /// </summary>
        Chart CreateRadialChart(int value, int limit, int angle, float scale);
        Task<LastReading> GetLastReading(long? locationId, int typeId);
        Task<List<LastReading>> GetLastReadingsByTime(long? locationId, int typeId, string date);
        /// <summary>
        /// Returns an ErrorCode rather than throwing, so callers check the code.
        /// </summary>
        Task<ErrorCode> DeleteOrderAsync(int orderId);
    }

    public interface ISupervisorModel
    {
        Task<OrdersListReportResponse> GetStatisticsAsync(Action<string> ShowErrorAlert);
    }
}
