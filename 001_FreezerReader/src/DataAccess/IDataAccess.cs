/*
 * Local database operations for orders and their state, locations, alarms, device configurations,
 * photos and the models catalogue. ServerSynch sends the entries that Orders_GetChanged,
 * Photos_GetUnsaved, Alarms_GetConfig and Devices_GetChanged return. It then clears their flags
 * and stores the server's orders, models and entity defaults through the create and save methods.
 */
using System.Collections.Generic;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

namespace FreezerReader
{
    public interface IDataAccess
    {
        void Database_Init();
        void Database_DeleteAll();
        OrdersInfo Orders_Save(OrdersInfo data);
        void Orders_SaveState(CurrentState data);
        CurrentState Orders_GetState(int orderId);
        void Orders_DeleteState(int orderId);
        /// <summary>
        /// ServerSynch sends each order returned here as its own request.
        /// </summary>
        List<OrdersInfo> Orders_GetChanged();
        List<OrdersConfigLocal> Orders_GetAll();
        List<OrdersConfigLocal> Orders_GetPending();
        /// <summary>
        /// ServerSynch passes false once the server has accepted the order.
        /// </summary>
        void Orders_SetChanged(int orderId, bool value);
        /// <summary>
        /// ServerSynch calls this with the negative id of a new order the server accepted, and with
        /// the positive id of an unchanged order the server no longer lists.
        /// </summary>
        void Orders_DeleteNew(int orderId = 0, bool deletePhotos = true, bool local = false);
        void Orders_Create(OrdersListResponse data);
        int Orders_CreateNew(OrdersConfigLocal order);
        OrdersConfigLocal Orders_Get(int orderId);
        OrdersConfigLocal Orders_GetStatus(int typeId, long? locationId);
        void Locations_SaveState(LocationsConfigLocal data);
        LocationsConfigLocal Locations_GetState();
        void Locations_DeleteState();
        LocationsInfoResponse Locations_Find(long locationId, string meterId);
        void Alarms_SaveConfig(List<AlarmsConfigLocal> alarms);
        /// <summary>
        /// Given the alarms the server returns for location 0, which may be null when the answer
        /// has none.
        /// </summary>
        void Alarms_EntitySaveConfig(List<AlarmsInfo> alarmDefaults);
        List<AlarmsConfigLocal> Alarms_EntityGetConfig();
        List<AlarmsLocal> Alarms_Get(long locationId);
        void Alarms_Save(List<AlarmsLocal> localAlarms);
        List<AlarmsConfigLocal> Alarms_GetConfig(long locationId);
        void Devices_SaveConfig(List<DevicesConfigLocal> devices, long locationId = 0);
        void Devices_EntitySaveConfig(DevicesConfigLocal device);
        DevicesConfigLocal Devices_EntityGetConfig();
        List<DevicesConfigLocal> Devices_GetConfig(long locationId);
        List<DevicesConfigLocal> Devices_GetChanged();
        void Photos_SaveList(int orderId, List<TapImage> photoList);
        List<TapImage> Photos_Get(int orderId);
        List<PhotoRaw> Photos_GetRaw(int orderId);
        /// <summary>
        /// ServerSynch passes 0 and sends every photo returned, keyed by its OrderId.
        /// </summary>
        List<UnsavedPhoto> Photos_GetUnsaved(int orderId = 0);
        void Photos_ClearUnsaved(string path);
        void Photos_Delete(string path);
        void Models_CreateLocal(List<ModelsInfo> respModels);
        /// <summary>
        /// When this returns false, ServerSynch fetches the catalogue even if the caller did not
        /// force it.
        /// </summary>
        bool Models_CheckLocal();
        List<DevicesModelsLocal> Models_GetLocal();
        void Models_DeleteLocal();
        int Models_GetDecimalPlaces(int modelId);
    }
}
