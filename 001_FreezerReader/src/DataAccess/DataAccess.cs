/*
 * Keeps the app's local SQLite store for orders, saved page state, photos, alarms, device settings
 * and device models, and maps between stored rows and the app's data types. Every method gets the
 * shared connection from App.LocalDatabase, and most wrap their queries in one static lock so that
 * calls from different threads do not overlap on it. Database_Init must run first so that the
 * tables exist. Locally created orders get negative ids, which Orders_DeleteNew later uses to find
 * them. Rows edited on the device carry a Changed flag that the *_GetChanged and *_GetConfig(0)
 * queries select and the clear/set methods reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static FreezerReader.DataTypes;
using FreezerReader.LocalDb.Tables;
using SQLite;

namespace FreezerReader
{
    /// <summary>
    /// Implements IDataAccess over the local SQLite database. It holds no per-instance state, so
    /// any number of instances share the same tables and the same static lock.
    /// </summary>
    public class DataAccess : IDataAccess
    {
        #region "Public Methods"

        /// <summary>
        /// Fallback that Models_GetDecimalPlaces returns when a model is not stored locally or has
        /// no decimal places value.
        /// </summary>
        private const int DEFAULT_DECIMAL_PLACES = 2;
        /// <summary>
        /// Static, so it serialises database work across every DataAccess instance rather than per
        /// object. Most methods read or write App.LocalDatabase only inside lock (lockObj).
        /// </summary>
        private static readonly object lockObj = new object();

        /// <summary>
        /// Creates all ten tables. With sqlite-net, CreateTable leaves an existing table's rows
        /// alone and adds any missing columns, so it can run at every start-up. It must run before
        /// any other method here touches a table.
        /// </summary>
        public void Database_Init()
        {
            var databaseConnection = App.LocalDatabase;
            databaseConnection.CreateTable<AlarmsConfigEntity>();
            databaseConnection.CreateTable<DevicesConfigEntity>();
            databaseConnection.CreateTable<DevicesModelsLocal>();
            databaseConnection.CreateTable<PhotoRaw>();
            databaseConnection.CreateTable<OrdersState>();
            databaseConnection.CreateTable<OrdersConfigLocal>();
            databaseConnection.CreateTable<LocationsConfigLocal>();
            databaseConnection.CreateTable<AlarmsConfigLocal>();
            databaseConnection.CreateTable<DevicesConfigLocal>();
            databaseConnection.CreateTable<AlarmsLocal>();

        }

        // as Synchronized
        public OrdersInfo Orders_Save(OrdersInfo data)
        {
            var databaseConnection = App.LocalDatabase;

            var orderId = data.OrderId;

            OrdersConfigLocal orderToUpdate;

            lock (lockObj)
            {
                // Single throws when no row has this OrderId, so saving an order that
                // Orders_Create or Orders_CreateNew never stored ends in an exception rather than
                // an insert.
                orderToUpdate = databaseConnection.Table<OrdersConfigLocal>()
                            .Single(o => o.OrderId == orderId);

                orderToUpdate.StatusId = data.StatusId;
                orderToUpdate.Notes = data.Notes;
                orderToUpdate.UpdateDate = data.UpdateDate;
                // Setting Changed marks the row for Orders_GetChanged, which picks up rows edited
                // on the device.
                orderToUpdate.Changed = true;

                orderToUpdate.ModuleId = data.Local.ModuleId;
                orderToUpdate.Latitude = data.Local.Latitude;
                orderToUpdate.Longitude = data.Local.Longitude;
                orderToUpdate.Locality = data.Local.Locality;
                orderToUpdate.StreetName = data.Local.StreetName;
                orderToUpdate.Country = data.Local.Country;

                // Only the first sensor is stored; the row has one set of sensor columns. An empty
                // or null sensors array throws here, inside the lock, before anything is written.
                var sensor = data.Local.Config.sensors[0];
                orderToUpdate.SensorId = sensor.sensor_id;
                orderToUpdate.ModelId = sensor.model_id ?? 200;
                orderToUpdate.Model = sensor.model;
                orderToUpdate.Reading = sensor.local_read;

                databaseConnection.Update(orderToUpdate);
            }

            // Maps the updated row outside the lock, so the returned OrdersInfo reflects what was
            // just written.
            var result = MapClasses.Mapper.Map<OrdersInfo>(orderToUpdate);
            return result;
        }

        /// <summary>
        /// Save State data and photos from current tab before page changes
        /// </summary>
        /// <param name="data">The data.</param>
        //as Synchronized
        public void Orders_SaveState(CurrentState data)
        {
            // A null state or a state with no order details is ignored, because the order id that
            // keys both the state row and the photos comes from OrderDetails.
            if (data?.OrderDetails == null)
            {
                return;
            }

            // The saved row is the order details plus the three flags that Orders_GetState returns
            // in its tuple. InsertOrReplace keeps one state row per key, and DeleteOrderState
            // deletes it by order id.
            var orderState = MapClasses.Mapper.Map<OrdersState>(data.OrderDetails);
            orderState.OriginalNotes = data.OriginalNotes;
            orderState.WasChanged = data.WasChanged;
            orderState.IsSuspended = data.IsSuspended;


            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    // A failed write is swallowed, so the caller gets no sign that the state was
                    // not stored. The photos below are still saved.
                    dbConn.InsertOrReplace(orderState);
                }
                catch { }
            }

            if (data.Photos?.Count > 0)
            {
                // Runs after the lock block is left. Photos_SaveList takes lockObj itself.
                Photos_SaveList(data.OrderDetails.OrderId, data.Photos);
            }
        }

        /// <summary>
        /// Gets the state of the current order from DB if it is present.
        /// </summary>
        /// <param name="orderId">The order identifier.</param>
        public CurrentState Orders_GetState(int orderId)
        {
            // When no state row exists, GetOrderstate gives a null order, empty notes and false
            // flags. The photos are still loaded, so the result can hold photos without order
            // details.
            var (order, notes, wasChanged, isSuspended) = GetOrderstate(orderId);

            var current = new CurrentState()
            {
                OrderDetails = order,
                OriginalNotes = notes,
                WasChanged = wasChanged,
                IsSuspended = isSuspended,
                Photos = Photos_Get(orderId)
            };

            return current;
        }

        public void Orders_DeleteState(int orderId)
        {
            DeleteOrderState(orderId);
        }

        // as Synchronized
        public void Locations_SaveState(LocationsConfigLocal data)
        {
            if (data == null)
            {
                return;
            }

            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    dbConn.InsertOrReplace(data);
                }
                catch { }
            }
        }

        public LocationsConfigLocal Locations_GetState()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    // FirstOrDefault returns null when nothing is stored. Query errors also give
                    // null.
                    return dbConn.Table<LocationsConfigLocal>().FirstOrDefault();
                }
                catch
                {
                    return null;
                }
            }
        }

        // as Synchronized
        public void Locations_DeleteState()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    dbConn.DeleteAll<LocationsConfigLocal>();
                }
                catch { }
            }
        }

        // as Synchronized
        public void Alarms_SaveConfig(List<AlarmsConfigLocal> alarms)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                foreach (var alarm in alarms)
                {
                    // Builds a key from the location and alarm type. For example, LocationId 12
                    // and Type 3 give 12*10000+3 = 120003, stored as "120003". Each pair gets a
                    // distinct string as long as Type stays below 10000.
                    alarm.IdKey = (alarm.LocationId * 10000 + alarm.Type).ToString();
                    dbConn.InsertOrReplace(alarm);
                }
            }
        }

        // as Synchronized  !!
        public void Alarms_EntitySaveConfig(List<AlarmsInfo> alarmDefaults)
        {
            // Null or empty input returns before the delete below, so the stored defaults are kept
            // unless a non-empty list arrives.
            if (alarmDefaults == null || alarmDefaults.Count() <= 0)
            {
                return;
            }

            var alarms = MapClasses.Mapper.Map<List<AlarmsInfo>, List<AlarmsConfigEntity>>(alarmDefaults);
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    // Clears the old defaults so the table holds exactly the new list. A failed
                    // delete is ignored and the inserts still run.
                    dbConn.DeleteAll<AlarmsConfigEntity>();
                }
                catch { }
                foreach (var alarm in alarms)
                {
                    dbConn.InsertOrReplace(alarm);
                }
            }
        }

        // as Synchronized
        public List<AlarmsLocal> Alarms_Get(long locationId)
        {
            var dbConn = App.LocalDatabase;

            IEnumerable<AlarmsLocal> alarmList;
            // With locationId 0, the method returns every stored alarm dated from ten days before
            // the last connection onward. For example, if LastConnection is day D, alarms from
            // D-10 on are kept. With a specific location, the date cut-off does not apply and all
            // of that location's alarms are returned.
            DateTime fromDate = PersistentData.LastConnection.AddDays(-10);
            lock (lockObj)
            {
                try
                {
                    alarmList = locationId == 0 ?
                        dbConn.Table<AlarmsLocal>().Where(alarm => alarm.Date >= fromDate).ToList() :
                        dbConn.Table<AlarmsLocal>().Where(alarm => alarm.LocationId == locationId).ToList();
                }
                catch
                {
                    // Query failures give an empty list, so callers cannot tell an error from no
                    // alarms.
                    return new List<AlarmsLocal>();
                }
            }
            return alarmList.ToList();
        }

        // as Synchronized
        public void Alarms_Save(List<AlarmsLocal> localAlarms)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                foreach (var alarm in localAlarms)
                {
                    // Uses the same location*10000+type key as Alarms_SaveConfig. For example,
                    // LocationId 7 and Type 2 give "70002".
                    alarm.IdKey = (alarm.LocationId * 10000 + alarm.Type).ToString();
                    dbConn.InsertOrReplace(alarm);
                }
            }
        }

        // as Synchronized
        public List<AlarmsConfigLocal> Alarms_GetConfig(long locationId)
        {
            var dbConn = App.LocalDatabase;

            IEnumerable<AlarmsConfigLocal> confList;
            lock (lockObj)
            {
                try
                {
                    // locationId 0 selects every config row flagged Changed across all locations,
                    // not the rows of location 0.
                    confList = locationId == 0?
                        dbConn.Table<AlarmsConfigLocal>().Where(alarm => alarm.Changed == true).ToList() :
                        dbConn.Table<AlarmsConfigLocal>().Where(alarm => alarm.LocationId == locationId).ToList();

                }
                catch
                {
                    return new List<AlarmsConfigLocal>();
                }
            }
            return confList.ToList();
        }

        /// <summary>
        /// Empties the alarms table. Database_DeleteAll does not touch this table, so this is the
        /// way to clear it.
        /// </summary>
        public void Alarms_Delete()
        {
            App.LocalDatabase.DeleteAll<AlarmsLocal>();
        }

        public void Alarms_DeleteConfig()
        {
            App.LocalDatabase.DeleteAll<AlarmsConfigLocal>();
        }

        // as Synchronized
        public void Devices_SaveConfig(List<DevicesConfigLocal> devices, long locationId = 0)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                foreach (var item in devices)
                {
                    if (locationId != 0)
                    {
                        item.LocationId = locationId;
                    }
                    dbConn.InsertOrReplace(item);
                }
            }
        }

        // as Synchronized !!
        public void Devices_EntitySaveConfig(DevicesConfigLocal device)
        {
            if (device == null)
            {
                return;
            }

            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    dbConn.DeleteAll<DevicesConfigEntity>();
                }
                catch { }
                var entity = MapClasses.Mapper.Map<DevicesConfigEntity>(device);
                dbConn.InsertOrReplace(entity);
            }
        }

        // as Synchronized
        public List<DevicesConfigLocal> Devices_GetConfig(long locationId)
        {
            var dbConn = App.LocalDatabase;
            List<DevicesConfigLocal> devicesList;
            lock (lockObj)
            {
                try
                {
                    if (locationId != 0)
                    {
                        devicesList = dbConn.Table<DevicesConfigLocal>().Where(mod => mod.LocationId == locationId).ToList();
                    }
                    else
                    {
                        devicesList = dbConn.Table<DevicesConfigLocal>().Where(config => config.Changed == true).ToList();
                    }
                }
                catch
                {
                    return null;
                }
            }
            return devicesList;
        }

        // as Synchronized
        public List<DevicesConfigLocal> Devices_GetChanged()
        {
            List<DevicesConfigLocal> devices = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                devices = dbConn.Table<DevicesConfigLocal>().Where(config => config.Changed == true).ToList();
            }
            return devices;
        }

        // as Synchronized
        public void Devices_DeleteConfig()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    dbConn.DeleteAll<DevicesConfigLocal>();
                }
                catch { }
            }
        }

        // as Synchronized
        public void Photos_SaveList(int orderId, List<TapImage> photoList)
        {
            if (photoList == null)
            {
                return;
            }

            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                foreach (var photo in photoList)
                {
                    var photoToSave = new PhotoRaw
                    {
                        OrderId = orderId,
                        Path = photo.Name,
                        Saved = photo.Saved
                    };

                    try
                    {
                        // A failed insert is swallowed per photo, so the remaining photos are
                        // still written.
                        dbConn.InsertOrReplace(photoToSave);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Gets Photos for Order.
        /// </summary>
        /// <param name="orderId">The order identifier.</param>
        public List<TapImage> Photos_Get(int orderId)
        {
            var dbConn = App.LocalDatabase;
            IEnumerable<PhotoRaw> photoList;
            lock (lockObj)
            {
                try
                {
                    photoList = dbConn.Table<PhotoRaw>().Where(photo => photo.OrderId == orderId).ToList();
                }
                catch
                {
                    return new List<TapImage>();
                }
            }

            var resultList = new List<TapImage>();

            foreach (var item in photoList)
            {
                var newPhoto = new TapImage
                {
                    Name = item.Path,
                    Saved = item.Saved
                };
                resultList.Add(newPhoto);
            }
            // Sorts by name as strings, newest-looking names first only when names sort that way.
            // For example, "img_2" comes before "img_10", because '2' sorts after '1'.
            resultList = new List<TapImage>(resultList.OrderByDescending(photo => photo.Name));

            return resultList;
        }

        // as Synchronized
        public List<PhotoRaw> Photos_GetRaw(int orderId)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    return dbConn.Table<PhotoRaw>().Where(photo => photo.OrderId == orderId).ToList();
                }
                catch
                {
                    return new List<PhotoRaw>();
                }
            }
        }

        /// <summary>
        /// With the default orderId 0, it returns unsaved photos of all orders; otherwise only
        /// those of the given order. Unlike the other photo queries, there is no try/catch here.
        /// </summary>
        public List<UnsavedPhoto> Photos_GetUnsaved(int orderId = 0)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                IEnumerable<PhotoRaw> photoList;

                if (orderId == 0)
                {
                    photoList = dbConn.Table<PhotoRaw>().Where(photo => photo.Saved == false).ToList();

                }
                else
                {
                    photoList = dbConn.Table<PhotoRaw>().Where(photo => photo.Saved == false && photo.OrderId == orderId).ToList();
                }

                // Loads only id and location of every order, to attach each photo's LocationId
                // through the join below.
                var tempOrderList = dbConn.Table<OrdersConfigLocal>().Select(order => new { orderid = order.OrderId, locationid = order.LocationId }).ToList();

                // An inner join: an unsaved photo whose order row no longer exists is left out of
                // the result.
                var resultList = (
                                    from photo in photoList
                                    join order in tempOrderList on photo.OrderId equals order.orderid
                                    select new UnsavedPhoto()
                                    {
                                        OrderId = photo.OrderId,
                                        LocationId = order.locationid,
                                        Path = photo.Path,
                                        Saved = photo.Saved
                                    }).ToList();

                return resultList;
            }
        }

        public void Photos_ClearUnsaved(string path)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // Single throws when no photo row has this path, so clearing a path that was never
                // saved ends in an exception.
                var pic = dbConn.Table<PhotoRaw>().Single(photo => photo.Path == path);
                pic.Saved = true;

                dbConn.Update(pic);
            }
        }

        /// <summary>
        /// Null or empty paths are ignored. A missing row or a failed delete is swallowed.
        /// </summary>
        public void Photos_Delete(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return;
            }

            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    dbConn.Delete<PhotoRaw>(path);
                }
                catch { }
            }
        }

        // as Synchronized
        public List<OrdersInfo> Orders_GetChanged()
        {
            List<OrdersConfigLocal> changedOrders = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                changedOrders = dbConn.Table<OrdersConfigLocal>().Where(order => order.Changed == true).ToList();
            }

            var result = MapClasses.Mapper.Map<List<OrdersConfigLocal>, List<OrdersInfo>>(changedOrders);
            // Depends on the mapped list keeping the same order and count as changedOrders, since
            // result[i] is filled from changedOrders[i]. Mapped items must also have a non-null
            // Local.
            for (int i = 0; i < result.Count; i++)
            {
                // Rebuilds the sensor config from the flat sensor columns stored by Orders_Save
                // and Orders_Create, always as a one-sensor array with num_sensors 1.
                result[i].Local.Config = new SensorsConfig();
                var list = new List<SensorsInfo>();
                var sensor = new SensorsInfo()
                {
                    sensor_id = 32,
                    module_id = changedOrders[i].ModuleId,
                    model_id = changedOrders[i].ModelId,
                    model = changedOrders[i].Model,
                    local_read = changedOrders[i].Reading
                };
                list.Add(sensor);

                result[i].Local.Config.sensors = list.ToArray();
                result[i].Local.Config.num_sensors = list.Count();
            }
            return result;
        }

        // as Synchronized 
        public List<OrdersConfigLocal> Orders_GetAll()
        {
            List<OrdersConfigLocal> ordersLocal = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                ordersLocal = dbConn.Table<OrdersConfigLocal>().ToList();
            }

            // The stored rows are passed through the mapper before they are handed out.
            var ordersToReturn = MapClasses.Mapper.Map<List<OrdersConfigLocal>, List<OrdersConfigLocal>>(ordersLocal);

            return ordersToReturn;
        }

        // as Synchronized
        public List<OrdersConfigLocal> Orders_GetPending()
        {
            List<OrdersConfigLocal> ordersLocal = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // Pending means status OnHold or Verifying.
                ordersLocal = dbConn.Table<OrdersConfigLocal>().Where(order => order.StatusId == (int)OrdersStatus.OnHold || order.StatusId == (int)OrdersStatus.Verifying).ToList();
            }

            var ordersToReturn = MapClasses.Mapper.Map<List<OrdersConfigLocal>, List<OrdersConfigLocal>>(ordersLocal);

            return ordersToReturn;
        }

        // as Synchronized
        public void Orders_SetChanged(int orderId, bool value)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // Single throws when the order is missing.
                var order = dbConn.Table<OrdersConfigLocal>().Single(o => o.OrderId == orderId);
                order.Changed = value;
                dbConn.Update(order);
            }
        }

        // as Synchronized
        public void Orders_ClearChanged()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // Loads every flagged row and updates each one separately, all under one lock, so
                // no other method can flag a row midway.
                dbConn.Table<OrdersConfigLocal>().Where(order => order.Changed == true).ToList().ForEach((o) =>
                {
                    o.Changed = false;
                    dbConn.Update(o);
                });
            }
        }

        /// <summary>
        /// orderId 0 selects every order with a negative id, meaning orders created on the device
        /// by Orders_CreateNew. A specific id selects that order only. With local true, only rows
        /// with StatusId 0 are deleted, in either mode.
        /// </summary>
        public void Orders_DeleteNew(int orderId = 0, bool deletePhotos = true, bool local = false)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                List<OrdersConfigLocal> ordersToDelete;

                try
                {
                    ordersToDelete = orderId == 0 ?
                        dbConn.Table<OrdersConfigLocal>().Where(o => o.OrderId < 0 && (local == false || o.StatusId == 0)).ToList() :
                        dbConn.Table<OrdersConfigLocal>().Where(o => o.OrderId == orderId && (local == false || o.StatusId == 0)).ToList();
                }
                catch
                {
                    return;
                }

                // Returns when nothing matches, so no photo deletes are attempted.
                if (ordersToDelete.Count == 0) { return; }

                foreach (var item in ordersToDelete)
                {
                    try
                    {
                        // Photos are removed before their order, and only when deletePhotos is
                        // set. With false, the photo rows outlive the order and
                        // Photos_GetUnsaved's join no longer returns them.
                        if (deletePhotos) { dbConn.Table<PhotoRaw>().Delete(photo => photo.OrderId == item.OrderId); }
                        // Deletes by primary key. Errors are swallowed per order, so one failure
                        // does not stop the rest.
                        dbConn.Delete<OrdersConfigLocal>(item.OrderId);
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Stores server orders, copying the first sensor's fields into the flat sensor columns.
        /// When the data is missing, the Model column gets a text marker instead: "No Local", "No
        /// Config" or "No Sensor", depending on which level is absent.
        /// </summary>
        public void Orders_Create(OrdersListResponse data)
        {
            if (data?.Orders == null || data.Orders.Count() <= 0)
            {
                return;
            }

            var dbConn = App.LocalDatabase;
            // Takes the lock once per insert rather than for the whole loop, so other calls can
            // run between orders.
            foreach (var order in data.Orders)
            {
                var orderLocal = MapClasses.Mapper.Map<OrdersConfigLocal>(order);

                if (order.Local != null)
                {
                    if (order.Local.Config != null)
                    {
                        if (order.Local.Config.sensors != null)
                        {
                            orderLocal.SensorId = order.Local.Config.sensors[0].sensor_id;
                            orderLocal.Model = order.Local.Config.sensors[0].model;
                            // A missing model id becomes 0 here, while Orders_Save substitutes
                            // 200.
                            orderLocal.ModelId = order.Local.Config.sensors[0].model_id ?? 0;
                            orderLocal.Reading = order.Local.Config.sensors[0].local_read;
                            orderLocal.ModuleId = order.Local.ModuleId;
                            orderLocal.LocationId = order.Local.LocationId;

                            if (!DateTime.TryParseExact(order.Local.Config.sensors[0].cr_date, "dd/MM/yyyy HH:mm", 
                                System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out DateTime datetime))
                            {
                                if(!DateTime.TryParseExact(order.Local.Config.sensors[0].cr_date, "dd/MM/yyyy HH:mm:ss",
                                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out datetime))
                                datetime = default(DateTime);
                            }

                            // Re-formats a parsed date as year/month/day with seconds, so a value
                            // read as "dd/MM/yyyy HH:mm" comes out with ":00" seconds appended.
                            orderLocal.ReadingDate = datetime == default(DateTime) ? null : datetime.ToString("yyyy/MM/dd HH:mm:ss");

                            // if in server was miss configured disable module modification as it won't work
                            if (orderLocal.ModelId == 0)
                            {
                                orderLocal.Changed = false;
                            }

                        }
                        else
                        {
                            orderLocal.Model = "No Sensor";
                        }
                    }
                    else
                    {
                        orderLocal.Model = "No Config";
                    }

                }
                else
                {
                    orderLocal.Model = "No Local";
                }

                // Every order from the server is stored unflagged, whatever happened above, so
                // Orders_GetChanged returns only later local edits.
                orderLocal.Changed = false;
                lock (lockObj)
                {
                    // InsertOrReplace lets a re-downloaded order overwrite the stored row with the
                    // same key.
                    dbConn.InsertOrReplace(orderLocal);
                }
            }
        }

        // as Synchronized
        public int Orders_CreateNew(OrdersConfigLocal order)
        {
            var dbConn = App.LocalDatabase;
            int result = -1;
            lock (lockObj)
            {
                var newOrder = MapClasses.Mapper.Map<OrdersConfigLocal, OrdersConfigLocal>(order);

                if (dbConn.Table<OrdersConfigLocal>().Count() > 0)
                {
                    // For example, ids {5, -2} give min(-2, 0) - 1 = -3, and ids {5, 7} give
                    // min(5, 0) - 1 = -1. An empty table keeps -1. Counting and inserting inside
                    // the lock keeps two concurrent calls from taking the same id.
                    result = Math.Min(dbConn.Table<OrdersConfigLocal>().Min(x => x.OrderId), 0) - 1;
                }
                newOrder.OrderId = result;
                // Insert, not InsertOrReplace, so an existing row with this id would make the call
                // throw.
                dbConn.Insert(newOrder);
            }
            return result;
        }

        // as Synchronized
        public void Models_CreateLocal(List<ModelsInfo> respModels)
        {
            // Null or empty input returns before the delete, so stored models are kept.
            if (!(respModels?.Count > 0)) return;

            var models = MapClasses.Mapper.Map<List<ModelsInfo>, List<DevicesModelsLocal>>(respModels);
            if (models?.Count <= 0) return;

            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // Replaces all stored models with the new list.
                dbConn.DeleteAll<DevicesModelsLocal>();

                foreach (var model in models)
                {
                    var modelLocal = MapClasses.Mapper.Map<DevicesModelsLocal>(model);
                    dbConn.InsertOrReplace(modelLocal);
                }
            }
        }

        // as Synchronized
        public bool Models_CheckLocal()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                var devicesModelsFirst = dbConn.Table<DevicesModelsLocal>().FirstOrDefault();

                // True only when a row exists and its ModelId is positive. An empty table gives
                // null, and null > 0 is false.
                return devicesModelsFirst?.ModelId > 0;
            }
        }

        // as Synchronized
        public List<DevicesModelsLocal> Models_GetLocal()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                var models = dbConn.Table<DevicesModelsLocal>().ToList();
                return MapClasses.Mapper.Map<List<DevicesModelsLocal>, List<DevicesModelsLocal>>(models);
            }
        }

        // as Synchronized
        public void Models_DeleteLocal()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                dbConn.DeleteAll<DevicesModelsLocal>();
            }
        }

        // as Synchronized
        public int Models_GetDecimalPlaces(int modelId)
        {
            DevicesModelsLocal model = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // SingleOrDefault throws when two rows share the model id. A missing model gives
                // null, and then the default of 2 is returned.
                model = dbConn.Table<DevicesModelsLocal>().SingleOrDefault(m => m.ModelId == modelId);
            }

            return model?.DecimalPlaces ?? DEFAULT_DECIMAL_PLACES;
        }

        // as Synchronized
        public OrdersConfigLocal Orders_Get(int orderId)
        {
            var dbConn = App.LocalDatabase;

            OrdersConfigLocal orderToReturn = null;
            lock (lockObj)
            {
                try
                {
                    // Single throws when the order is absent. The catch turns that into null, so
                    // null means not found or unreadable.
                    orderToReturn = dbConn.Table<OrdersConfigLocal>().Single(order => order.OrderId == orderId);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            if (orderToReturn != null)
            {
                try
                {
                    // A mapping error also gives null rather than an exception.
                    var result = MapClasses.Mapper.Map<OrdersConfigLocal, OrdersConfigLocal>(orderToReturn);
                    return result;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        // as Synchronized
        public OrdersConfigLocal Orders_GetStatus(int typeId, long? locationId)
        {
            var dbConn = App.LocalDatabase;
            OrdersConfigLocal result = null;
            lock (lockObj)
            {
                try
                {
                    // Newest order by AssignedDate for the location. typeId 0 accepts any type.
                    // Query errors are swallowed and give null.
                    result = dbConn.Table<OrdersConfigLocal>().OrderByDescending(order => order.AssignedDate).FirstOrDefault(order => (typeId == 0 || order.TypeId == typeId) && order.LocationId == locationId);

                }
                catch { }
            }

            return result;
        }

        // as Synchronized
        public LocationsInfoResponse Locations_Find(long locationId, string meterId)
        {
            OrdersConfigLocal orderInfo = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                // A positive locationId takes precedence; meterId is only tried when locationId is
                // 0 or negative, and is matched against ModuleId. With neither, the result is
                // null.
                if (locationId > 0)
                {
                    orderInfo = dbConn.Table<OrdersConfigLocal>().FirstOrDefault(order => order.LocationId == locationId);
                }
                else if (!string.IsNullOrEmpty(meterId))
                {
                    orderInfo = dbConn.Table<OrdersConfigLocal>().FirstOrDefault(order => order.ModuleId == meterId);
                }
            }

            if (orderInfo == null)
            {
                return null;
            }

            try
            {
                var result = MapClasses.Mapper.Map<OrdersConfigLocal, LocationsInfoResponse>(orderInfo);
                // Marks the lookup as successful, since the mapped order alone carries no result
                // code.
                result.result = ErrorCode.E_OK;

                return result;
            }
            catch { return null; }
        }

        /// <summary>
        /// Gets the state of the current order from DB if it is present.
        /// </summary>
        /// <param name="orderId">The order identifier.</param>
        private (OrdersConfigLocal, string, bool, bool) GetOrderstate(int orderId)
        {
            // Returns the state as a tuple of order details, original notes, changed flag and
            // suspended flag. A missing row makes Single throw, and the catch gives the empty
            // tuple that Orders_GetState passes on.
            var dbConn = App.LocalDatabase;

            OrdersState orderToReturn = null;
            lock (lockObj)
            {
                try
                {
                    orderToReturn = dbConn.Table<OrdersState>().Single(order => order.OrderId == orderId);
                }
                catch (Exception)
                {
                    return (null, string.Empty, false, false);
                }
            }

            if (orderToReturn != null)
            {
                return (
                    MapClasses.Mapper.Map<OrdersState, OrdersConfigLocal>(orderToReturn),
                    orderToReturn.OriginalNotes,
                    orderToReturn.WasChanged,
                    orderToReturn.IsSuspended);
            }
            else
            {
                return (null, string.Empty, false, false);
            }
        }

        public void DeleteOrderState(int orderId)
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    // Deletes by primary key, the order id used by Orders_SaveState. A missing row
                    // or error is swallowed.
                    dbConn.Delete<OrdersState>(orderId);
                }
                catch { }
            }
        }

        /// <summary>
        /// Clears eight of the ten tables under one lock. Device models and alarm rows are kept;
        /// Models_DeleteLocal and Alarms_Delete clear those.
        /// </summary>
        public void Database_DeleteAll()
        {
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                dbConn.DeleteAll<AlarmsConfigEntity>();
                dbConn.DeleteAll<DevicesConfigEntity>();
                dbConn.DeleteAll<OrdersState>();
                dbConn.DeleteAll<OrdersConfigLocal>();
                dbConn.DeleteAll<PhotoRaw>();
                dbConn.DeleteAll<LocationsConfigLocal>();
                dbConn.DeleteAll<AlarmsConfigLocal>();
                dbConn.DeleteAll<DevicesConfigLocal>();
            }
        }

        // as Synchronized
        public List<AlarmsConfigLocal> Alarms_EntityGetConfig()
        {
            List<AlarmsConfigEntity> config = null;
            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                config = dbConn.Table<AlarmsConfigEntity>().ToList();
            }

            // An empty table yields an empty mapped list.
            return MapClasses.Mapper.Map<List<AlarmsConfigEntity>, List<AlarmsConfigLocal>>(config);
        }

        // as Synchronized
        public DevicesConfigLocal Devices_EntityGetConfig()
        {
            DevicesConfigEntity config;

            var dbConn = App.LocalDatabase;
            lock (lockObj)
            {
                try
                {
                    // Single throws on zero rows and also on more than one. Both cases set config
                    // to null before mapping. Devices_EntitySaveConfig keeps the table at one row.
                    config = dbConn.Table<DevicesConfigEntity>().Single();
                }
                catch {
                    config = null;
                }
            }

            return MapClasses.Mapper.Map<DevicesConfigEntity, DevicesConfigLocal>(config);
        }

        #endregion
    }
}
