/*
 * Coordinates work orders between the local database, the server and the UI. It syncs and reads
 * orders, saves an order with its photos to the server, downloads photos block by block, queries
 * sensor readings, and builds display rows with radial temperature charts. Local data goes through
 * IDataAccess, full synchronization goes through IServerSynch, and single REST calls go through
 * ExecRestRequest using the token from PersistentData. ChartRadial is shared state that
 * GetDisplayListOrders overwrites for each order, so afterwards it holds the chart of the last
 * order in the list.
 */
using AutoMapper;
using FreezerReader.Communications;
using FreezerReader.Controls;
using FreezerReader.ExtensionMethods;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Resx;
using FreezerReader.Utils;
using Microcharts;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Events;
using Prism.Navigation;
using Prism.Services;
using static FreezerReader.DataTypes;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace FreezerReader.Models
{
    public class OrdersModel : IOrdersModel
    {
        readonly IDataAccess dataService;
        readonly IServerSynch serverService;
        readonly IEventAggregator AggregatorService;
        /// <summary>
        /// Overwritten for each order by GetDisplayListOrders; CreateRadialChart alone does not set
        /// it.
        /// </summary>
        public Chart ChartRadial { get; private set; }

        public OrdersModel(IDataAccess dataAccess, IServerSynch serverComm, IEventAggregator eventAggregator)
        {
            dataService = dataAccess;
            serverService = serverComm;
            AggregatorService = eventAggregator;
        }

        /// <summary>
        /// First calls Orders_DeleteNew(0, true, true) on the local store. Only for the server
        /// source does it run a sync and publish its status on the event aggregator. The returned
        /// list always comes from the local database: all orders for AllOrder, otherwise only
        /// pending ones.
        /// </summary>
        public async Task<List<OrdersConfigLocal>> GetOrdersAsync(DataTypes.GetOrdersMode mode, GetOrdersSource source = GetOrdersSource.FromServer, bool isForced = false)
        {
            dataService.Orders_DeleteNew(0, true, true);
            if(source == GetOrdersSource.FromServer)
            {
                CommStatusOption opt = await serverService.SynchWithServerAsync(SyncOrigin.ViewModel, isForced);
                AggregatorService.GetEvent<SyncStatusChangedEventArgs>().Publish(new SyncStatusChanged() { Origin = SyncOrigin.ViewModel, Status = opt });
            }

            return mode == DataTypes.GetOrdersMode.AllOrder? dataService.Orders_GetAll() : dataService.Orders_GetPending();
        }

        /// <summary>
        /// Runs a sync before reading the order from the local store; unlike GetOrdersAsync it
        /// ignores the sync result and publishes nothing.
        /// </summary>
        public async Task<OrdersConfigLocal> GetOrderAsync(int orderId)
        {
            await serverService.SynchWithServerAsync(SyncOrigin.ViewModel);
            return dataService.Orders_Get(orderId);
        }

        /// <summary>
        /// Returns null when the photo list request gets no reply or a non-OK result; otherwise it
        /// downloads the photos one after another and returns those that arrived.
        /// </summary>
        public async Task<List<TapImage>> LoadPhotosAsync(int orderId, IProgress<int> progress)
        {
            OrdersListPhotoResponse response = await ExecRestRequest.ExecAsync(() => { return RestRequests.DeleteGet<OrdersListPhotoResponse>(RestCommands.PhotosList, PersistentData.GetToken(), orderId.ToString()); });
            if ((response == null) || (response.result != ErrorCode.E_OK))
                return null;

            List<TapImage> photoList = new List<TapImage>();
            int loadBlocks = 0;
            int totalBlocks = 0;

            // The block total across all photos lets progress span the whole download; for
            // example, photos of 3 and 2 blocks give 5.
            foreach (OrderInfoPhoto item in response.Photos)
                totalBlocks += item.NumBlocks;

            foreach (OrderInfoPhoto item in response.Photos)
            {
                string fileName = await LoadPhotoAsync(item, progress, loadBlocks, totalBlocks);
                // loadBlocks advances even when a photo fails, so progress for later photos stays
                // aligned with their place in the total.
                loadBlocks += item.NumBlocks;

                // A failed download or a refused name yields an empty string and is left out of
                // the list.
                if (!string.IsNullOrEmpty(fileName))
                {
                    photoList.Add(new TapImage() { Name = fileName, Saved = true });
                }
            }

            return photoList;
        }


        /// <summary>
        /// Returns null and shows the camera error when no camera or photo support is reported, or
        /// when capture throws. Otherwise the photo is stored in the app's Photos directory rather
        /// than the album, sized so neither side exceeds 2000 pixels, and taken with the rear
        /// camera.
        /// </summary>
        public async Task<MediaFile> TakePhotoAsync(Action<string> ShowErrorAlert = null)
        {

            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                ShowErrorAlert?.Invoke(AppResources.msgErrCamera);
                return null;
            }

            try
            {
                return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                {
                    Directory = "Photos",
                    SaveToAlbum = false,
                    CompressionQuality = 75,
                    CustomPhotoSize = 50,
                    PhotoSize = PhotoSize.MaxWidthHeight,
                    MaxWidthHeight = 2000,
                    DefaultCamera = CameraDevice.Rear
                });
            }
            catch
            {
                ShowErrorAlert?.Invoke(AppResources.msgErrCamera);
                return null;
            }
        }


        /// <summary>
        /// True only when the sync reports the server as Available.
        /// </summary>
        public async Task<bool> SynchWithServer()
        {
            CommStatusOption option = await serverService.SynchWithServerAsync(SyncOrigin.ViewModel);
            return option == CommStatusOption.Available;
        }

        /// <summary>
        /// Saves the order and its photo list locally before any network call, so a suspended order
        /// or a failed upload still keeps the data on the device. It then posts the order, shows a
        /// flash message for the result, uploads unsaved photos when the post succeeds, and returns
        /// the resulting code.
        /// </summary>
        public async Task<ErrorCode> SaveDetailsAsync(OrdersInfo data, List<TapImage> photos, bool isSuspended, Action<string> ShowErrorAlert)
        {
            dataService.Orders_Save(data);
            dataService.Photos_SaveList(data.OrderId, photos);
            
            // The server receives bare file names taken from each stored path; with no stored
            // photos, data.Photos keeps whatever value it already had.
            List<PhotoRaw> orderPhotos = dataService.Photos_GetRaw(data.OrderId);

            if (orderPhotos?.Count > 0)
            {
                List<string> serverPhotos = new List<string>();
                foreach (PhotoRaw item in orderPhotos)
                    serverPhotos.Add(Path.GetFileName(item.Path));

                data.Photos = serverPhotos.ToArray();
            }

            // A new DependencyService is created per call to reach the flash-message service.
            IDependencyService serv = new DependencyService();

            // Suspended orders stay local: a flash message is shown and E_UNKNOWN is returned
            // without contacting the server.
            if (isSuspended)
            {
                serv.Get<IFlashMessages>().LongAlert(AppResources.flashOrderSavedLocaly);
                return ErrorCode.E_UNKNOWN;
            }

            // For status ids up to Pending, a positive LocationId is negated on the caller's
            // object before sending; for example, 1234 becomes -1234, while zero or negative ids
            // are left as they are. Photo uploads below send this same value.
            if(data.StatusId <= (int)OrdersStatus.Pending && data.Local.LocationId > 0)
            {
                data.Local.LocationId = -data.Local.LocationId;
            }

            // The endpoint takes a batch, so the single order is wrapped with a count of 1.
            OrdersConfig requestData = new OrdersConfig()
            {
                OrdersCount = 1,
                Orders = new OrdersInfo[1] { data }
            };

            OrdersCreateResponse res = await ExecRestRequest.ExecAsync(() => { return RestRequests.PostPut<OrdersCreateResponse, OrdersConfig>(RestCommands.OrdersConfig, requestData, PersistentData.GetToken()); });
            // With a reply, each known error code shows its own message and any other code shows
            // the generic errors message; with no reply, the no-communications message is shown.
            if (res != null)
                switch (res.result)
                {
                    case ErrorCode.E_OK:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashOrderSaved);
                        break;
                    case ErrorCode.E_INVALID_ENTITY:
                    case ErrorCode.E_INVALID_LOCATION:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashOrderLocationInvalid);
                        break;
                    case ErrorCode.E_INVALID_MODULE:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashOrderModuleInvalid);
                        break;
                    case ErrorCode.E_INVALID_ORDER:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashOrderInvalid);
                        break;
                    case ErrorCode.E_INVALID_DEVICE:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashDeviceInvalid);
                        break;
                    case ErrorCode.E_INVALID_DEVICE_CONFIG:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashDeviceConfigInvalid);
                        break;
                    case ErrorCode.E_INSTALLATION_TIMEOUT:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashInstallationTimeout);
                        break;
                    default:
                        serv.Get<IFlashMessages>().LongAlert(AppResources.flashOrderWithErrors);
                        break;
                }
            else
                serv.Get<IFlashMessages>().LongAlert(AppResources.flashNoComunications);


            // An installation timeout counts as success: the code is reset to E_OK, so the caller
            // sees E_OK unless a photo upload below fails.
            if ((res != null) && ((res.result == ErrorCode.E_OK) || (res.result == ErrorCode.E_INSTALLATION_TIMEOUT)))
            {
                res.result = ErrorCode.E_OK;
                
                List<UnsavedPhoto> photosToUpload = dataService.Photos_GetUnsaved(data.OrderId);
                if (photosToUpload != null)
                    foreach(UnsavedPhoto photo in photosToUpload)
                    {
                        // Each unsaved photo is posted with the order id and the possibly negated
                        // location id. A successful upload removes it from the unsaved list, a
                        // failed one stores its code, and no reply stores E_TOKEN_INVALID. A later
                        // success does not reset an earlier failure.
                        CmdResponse photoRes = await ExecRestRequest.ExecAsync(() => 
                        { 
                            return RestRequests.PostFile(photo.Path, data.OrderId.ToString(), data.Local.LocationId.ToString(), 
                                Path.GetFileName(photo.Path), PersistentData.GetToken()); 
                        });

                        if (photoRes != null)
                        {
                            if (photoRes.result == ErrorCode.E_OK)
                                dataService.Photos_ClearUnsaved(photo.Path);
                            else
                                res.result = photoRes.result;
                        }
                        else
                            res.result = ErrorCode.E_TOKEN_INVALID;
                    }

                // a new order's photos not uploaded are kept under the id the server gave it, for the next synchronization
                if (data.OrderId < 0)
                    dataService.Photos_GetUnsaved(data.OrderId).ForEach(photo => dataService.Photos_SaveList(res.OrderId, new List<TapImage> { new TapImage { Name = photo.Path } }));
                // The flag is true only when every photo upload succeeded or there was nothing to
                // upload.
                dataService.Orders_DeleteNew(data.OrderId, res.result == ErrorCode.E_OK);
            }

            // No reply gives E_UNKNOWN; otherwise the server's code, or the code of a failed photo
            // upload.
            return res == null? ErrorCode.E_UNKNOWN : res.result;
        }

        /// <summary>
        /// Pass-through to the local store's model list.
        /// </summary>
        public List<DevicesModelsLocal> GetModulesModels()
        {
            return dataService.Models_GetLocal();
        }

        /// <summary>
        /// Pass-through to the local store for one model's decimal places.
        /// </summary>
        public int GetDecimalPlaces(int modelId)
        {
            return dataService.Models_GetDecimalPlaces(modelId);
        }


        /// <summary>
        /// Downloads one photo block by block into one fixed folder shared by every order, creating
        /// the folder if needed. It returns the full file path, or an empty string if the name
        /// resolves outside that folder or any block request fails.
        /// </summary>
        async Task<string> LoadPhotoAsync(OrderInfoPhoto photo, IProgress<int> progress, int loadBlocks, int totalBlocks)
        {
            int nBlock, nBlocks = photo.NumBlocks;

            string photosPath = "/storage/emulated/0/Android/data/com.galnerel.FreezerReader/files/Pictures/Photos";
            if (!Directory.Exists(photosPath))
                Directory.CreateDirectory(photosPath);

            string fileName = Path.Combine(photosPath, photo.Photo);
            // The trailing separator makes the prefix check match whole folder names, so a sibling
            // folder whose name starts with the same text does not pass; a name such as ../x
            // resolves outside the folder and returns empty.
            string basePath = Path.GetFullPath(photosPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(fileName).StartsWith(basePath, StringComparison.Ordinal))
                return string.Empty;

            // The old file is deleted because OpenOrCreate would otherwise write over it in place
            // and keep any old bytes past the new length.
            if (File.Exists(fileName))
                File.Delete(fileName);

            using (FileStream photoStream = new FileStream(fileName, FileMode.OpenOrCreate))
            {
                nBlock = 0;
                while (nBlock < nBlocks)
                {
                    // Reports the block about to load as a share of all blocks, capped at 99; for
                    // example, the first block of 4 in total gives 25, and the last block gives
                    // 100, capped to 99.
                    progress.Report(Math.Min((int)(((double)(loadBlocks + nBlock + 1) / totalBlocks) * 100), 99));

                    // Blocks are requested 1-based, so the first request asks for block 1.
                    var response = await ExecRestRequest.ExecAsync(() => { return RestRequests.DeleteGet<OrdersDataPhotoResponse>(RestCommands.PhotosInfo, PersistentData.GetToken(), photo.Photo, photo.Path, (nBlock + 1).ToString()); });
                    if ((response == null) || (response.result != ErrorCode.E_OK))
                        return string.Empty;

                    // Only NumBytes bytes of the returned buffer are written.
                    photoStream.Write(response.Data, 0, response.NumBytes);

                    ++nBlock;
                }
            }

            return fileName;
        }

        /// <summary>
        /// Builds one display row per order; each row also gets its radial chart, which is stored
        /// in ChartRadial as it is made.
        /// </summary>
        public List<DisplayWorkOrder> GetDisplayListOrders(List<OrdersConfigLocal> orders)
        {
            List<DisplayWorkOrder> displayModelList = new List<DisplayWorkOrder>();

            foreach (OrdersConfigLocal item in orders)
            {
                string image_status;
                string image_ordertype;

                // A null reading counts as 0, and integer division truncates toward zero; for
                // example, -18456 becomes -1845.
                int temperature = (int)(item.Reading ?? 0) / 10; // thousandths of a degree to hundredths
                // The chart receives whole degrees: -1845 / 100 gives -18, on a scale of plus or
                // minus 30 starting at angle -230.
                ChartRadial = CreateRadialChart(temperature / 100, 30, -230, 1.2f);

                switch ((OrdersStatus)item.StatusId)
                {
                    case OrdersStatus.Pending:
                        image_status = "state_pending";
                        break;
                    case OrdersStatus.Completed:
                        image_status = "state_complete";
                        break;
                    case OrdersStatus.OnHold:
                        image_status = "state_suspended";
                        break;
                    case OrdersStatus.Verifying:
                        image_status = "state_verifying";
                        break;
                    // Status ids outside the four handled values get an empty image name.
                    default:
                        image_status = "";
                        break;
                }

                switch ((OrdersType)item.TypeId)
                {
                    case OrdersType.Install:
                        image_ordertype = "order_installer";
                        break;
                    case OrdersType.Read:
                        image_ordertype = "order_counter";
                        break;
                    case OrdersType.Repair:
                        image_ordertype = "order_support";
                        break;
                    case OrdersType.Uninstall:
                        image_ordertype = "order_delete";
                        break;
                    // Type ids outside the four handled values get an empty image name.
                    default:
                        image_ordertype = "";
                        break;
                }

                // The location id is passed through DecryptLocation for display, and a missing
                // AssignedDate shows a dashed placeholder. Temperature holds the whole degrees and
                // DotDecimal the tenths, both unsigned. For example, -1845 gives 18 and 4, and
                // Signal is "-" because it comes from the sign of the raw reading.
                displayModelList.Add(new DisplayWorkOrder
                {
                    OrderId = item.OrderId, 
                    LocationId = ((long)item.LocationId).DecryptLocation(),
                    ModuleId = item.ModuleId, Priority = item.Priority, Address = item.StreetName, TypeId = item.TypeId, 
                    StatusId = item.StatusId, AssignedName = item.AssignedName,
                    Date = item.AssignedDate?.ToString("yyyy/MM/dd HH:mm:ss") ?? "----/--/-- --:--:--",
                    Model = item.Model, ModelId = item.ModelId,
                    ImageStatus = image_status, ImageType = image_ordertype, ImageChart = ChartRadial,
                    Temperature = Math.Abs((temperature / 100) % 100),
                    DotDecimal = Math.Abs(Math.Abs(temperature / 10) % 10),
                    Signal = ((item.Reading > 0) ?  "+" : (item.Reading < 0) ? "-" : ""),
                });
            }
            return displayModelList;
        }



        /// <summary>
        /// Builds a two-entry chart on a range from -limit to limit: a background entry at the
        /// limit and the value entry at half the scale. Both entries use one color pair when the
        /// value is positive and another pair for zero or negative values.
        /// </summary>
        public Chart CreateRadialChart(int value, int limit, int angle, float scale) 
        {
            var entries = new List<MyEntry>
            {
                new MyEntry(limit) { Color = (value > 0) ? SKColor.Parse("#D4BCBC") : SKColor.Parse("#D5DEE3"), Scale = scale },
                new MyEntry(value) { Color = (value > 0) ? SKColor.Parse("#E14D4D") : SKColor.Parse("#2D9BD2"), Scale = scale/2f }
            };

            return new SensorChart { Entries = entries, MinValue = -limit, MaxValue = limit, StartAngle = angle };
        }


        /// <summary>
        /// Requests readings for the location and type from a fixed start date through tomorrow in
        /// UTC. It takes the first reading of the first sensor of the first device, and returns
        /// null when there is no reading or its date matches neither format.
        /// </summary>
        public async Task<LastReading> GetLastReading(long? locationId, int typeId)
        {
            DevicesReadResponse response = await ExecRestRequest.ExecAsync(() =>
            {
                return RestRequests.DeleteGet<DevicesReadResponse>(RestCommands.DevicesRead,
                PersistentData.GetToken(),
                locationId.ToString(), "-", "-", "-",
                typeId.ToString(), "-", "32", "01-01-2017",
                DateTime.UtcNow.AddDays(1).ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
                "-", "-");
            }, false, true);
            decimal value = 0;
            string date = null;

            // A null response fails this check, so the nested checks below only run with a
            // response whose result is OK.
            if (response?.result == ErrorCode.E_OK)
            {
                if(response?.num_devices != 0)
                {
                    if(response?.devices[0].num_sensors != 0)
                    {
                        if(response?.devices[0].sensors[0].num_readings != 0)
                        {
                            value = response.devices[0].sensors[0].readings[0].local_read;
                            date = response.devices[0].sensors[0].readings[0].date;
                        }
                    }
                }
            }
                

            if (date == null)
                return null;

            DateTime lastDate;
            // Accepts a day/month/year time with minutes only or with seconds.
            if (!(DateTime.TryParseExact(date, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDate) ||
                DateTime.TryParseExact(date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out lastDate)))
                return null;

            return new LastReading { value = value, date = lastDate };
        }


        /// <summary>
        /// Parses date as dd-MM-yyyy HH:mm:ss and throws on other formats. It then keeps the
        /// minutes but strips the hours to get the window start. For today, a time before 12 moves
        /// the start back 12 hours, and the end becomes one hour past the given time; for other
        /// days, the window is that whole day.
        /// </summary>
        public async Task<List<LastReading>> GetLastReadingsByTime(long? locationId, int typeId, string date)
        {
            DateTime curDate = DateTime.ParseExact(date, "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture);
            DateTime initDate = curDate.AddHours(-curDate.Hour);

            // For example, today at 09:40 requests from 12 on the previous day up to 10 today,
            // since the request format keeps only the hour; today at 15:20 requests 00 to 16; and
            // a past day requests 00 to 00 of the next day.
            if(DateTime.Now.Date == curDate.Date)
            {
                if (curDate.Hour < 12)
                    initDate = initDate.AddHours(-12);

                curDate = curDate.AddHours(1);
            }
            else
                curDate = initDate.AddDays(1);

            List<LastReading> listReadings = new List<LastReading>();
            DevicesReadResponse response = await ExecRestRequest.ExecAsync(() =>
            {
                return RestRequests.DeleteGet<DevicesReadResponse>(RestCommands.DevicesRead,
                PersistentData.GetToken(),
                locationId.ToString(), "-", "-", "-",
                typeId.ToString(), "-", "32",
                initDate.ToString("dd-MM-yyyy HH"), 
                curDate.ToString("dd-MM-yyyy HH"),
                "-", "-");
            }, false, true);

            // Returns null on failure, when there are no devices, or when the first device has no
            // sensors. Otherwise every detail of every reading of every sensor of every device is
            // flattened in server order.
            if ((response?.result != ErrorCode.E_OK) || (response?.devices.Length == 0) || (response.devices[0].sensors.Length == 0))
                return null;

            foreach(DevicesData devItem in response.devices)
                foreach(DevicesSensors sensItem in devItem.sensors)
                    foreach (SensorsReadings readItem in sensItem.readings)
                        foreach (ReadingsDetails item in readItem.details)
                            listReadings.Add(new LastReading 
                            {
                                value = item.local_read, date = DateTime.ParseExact(item.date_time, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)
                            });

            return listReadings;
        }


        /// <summary>
        /// E_UNKNOWN when no reply arrives; otherwise the server's result code.
        /// </summary>
        public async Task<ErrorCode> DeleteOrderAsync(int orderId)
        {
            CmdResponse response = await ExecRestRequest.ExecAsync(() => { return RestRequests.DeleteGet<CmdResponse>(RestCommands.OrdersClear, 
                PersistentData.GetToken(), orderId.ToString()); });

            if (response == null)
                return ErrorCode.E_UNKNOWN;

            if (response.result != ErrorCode.E_OK)
                return response.result;
            
            return ErrorCode.E_OK;
        }

    }
}
