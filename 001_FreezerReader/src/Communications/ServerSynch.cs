/*
 * Runs one synchronization with the server at a time: a static semaphore queues callers from every
 * instance, and the shared CommControl status reads Ongoing until the run ends. The steps run in a
 * fixed order. Local order changes and photos go first, then alarm and device configurations, then
 * orders, the models catalogue and the entity defaults are fetched, so the fetched order list
 * already holds what was just sent. Every server call goes through CallAsync. A missing answer
 * throws and skips the remaining steps, while a refusal only sets the failed flag and lets the
 * later steps run. The outcome is stored in PersistentData and CommControl and returned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

namespace FreezerReader.Communications
{
    public interface IServerSynch
    {
        Task<CommStatusOption> SynchWithServerAsync(SyncOrigin origin, bool isForced = false);
    }

    /// <summary>
    /// Sends the local changes (orders, photos, alarm and device configurations) and fetches the user's orders,
    /// the models catalogue and the entity's default configurations. One synchronization at a time.
    /// </summary>
    public class ServerSynch : IServerSynch
    {
        /// <summary>
        /// Static with a count of 1, so it is shared by every ServerSynch instance and a second
        /// caller waits for the running synchronization to finish.
        /// </summary>
        private static readonly SemaphoreSlim running = new SemaphoreSlim(1, 1);
        private readonly IDataAccess dataService;
        /// <summary>
        /// Reset at the start of each run and read once at its end; the semaphore keeps two runs
        /// from using it at the same time.
        /// </summary>
        private bool failed;

        public ServerSynch(IDataAccess dataAccess)
        {
            dataService = dataAccess;
        }

        public async Task<CommStatusOption> SynchWithServerAsync(SyncOrigin origin, bool isForced = false)
        {
            // The wait has no timeout, so a caller queued behind a slow run waits for the whole
            // run, including each call's 5 s wait and its retries.
            await running.WaitAsync();
            CommControl.SetSyncStatus(CommStatusOption.Ongoing);
            try
            {
                failed = false;
                await SendOrdersAsync();
                await SendConfigsAsync();
                await FetchAsync(isForced);
            }
            catch
            {
                // Any exception ends the run here, including the IOException that CallAsync throws
                // when a call gets no answer, so the steps after the throwing one are skipped.
                failed = true;
            }
            var status = failed ? CommStatusOption.Error : CommStatusOption.Available;
            if (failed)
            {
                PersistentData.LastConnError = DateTime.Now;
            }
            else
            {
                PersistentData.LastConnection = DateTime.Now;
            }
            CommControl.SetSyncStatus(status);
            running.Release();
            return status;
        }

        // a call the server must answer: no answer ends the synchronization; a refusal marks it as failed
        private async Task<T> CallAsync<T>(Func<Task<T>> func, bool isUpdate = false) where T : DefaultResponse
        {
            // isUpdate is passed through, so a call that changes data is not sent twice when the
            // first try goes unanswered.
            T response = await ExecRestRequest.ExecAsync(func, isUpdate);
            if (response == null)
            {
                // Caught in SynchWithServerAsync, which ends the run as Error.
                throw new IOException("no communications");
            }
            // The |= keeps one refusal for the rest of the run: if the orders call is refused and
            // every later call succeeds, the result is still Error.
            failed |= response.result != ErrorCode.E_OK;
            return response;
        }

        private async Task SendOrdersAsync()
        {
            // Maps each sent order's local id to the id in the server's answer. New orders carry
            // negative local ids, so an entry such as -3 -> 1520 lets their photos be sent under
            // 1520.
            var serverIds = new Dictionary<int, int>();
            foreach (OrdersInfo order in dataService.Orders_GetChanged())
            {
                // Each order is sent alone, so every order gets its own answer, its own server id
                // and its own acceptance or refusal.
                var request = new OrdersConfig { OrdersCount = 1, Orders = new[] { order } };
                var response = await CallAsync(() => RestRequests.PostPut<OrdersCreateResponse, OrdersConfig>(RestCommands.OrdersConfig, request, PersistentData.GetToken()), true);
                if (response.result == ErrorCode.E_OK)
                {
                    serverIds[order.OrderId] = response.OrderId;
                    dataService.Orders_SetChanged(order.OrderId, false);
                }
            }

            // photos of orders the server knows (a new order's under the id the server gave it)
            foreach (UnsavedPhoto photo in dataService.Photos_GetUnsaved(0))
            {
                // A photo of a refused new order finds no entry and keeps its negative id, so it
                // is skipped.
                int orderId = serverIds.TryGetValue(photo.OrderId, out int serverId) ? serverId : photo.OrderId;
                if (orderId < 0)
                {
                    continue;
                }
                var response = await CallAsync(() => RestRequests.PostFile(photo.Path, orderId.ToString(), photo.LocationId?.ToString(), Path.GetFileName(photo.Path), PersistentData.GetToken()), true);
                if (response.result == ErrorCode.E_OK)
                {
                    dataService.Photos_ClearUnsaved(photo.Path);
                }
                else if (orderId != photo.OrderId)
                {
                    // kept for the next synchronization under the id the server gave its order
                    dataService.Photos_SaveList(orderId, new List<TapImage> { new TapImage { Name = photo.Path } });
                }
            }

            // new orders come back from the server under their own ids (a refused one stays changed, to be sent again)
            foreach (int orderId in serverIds.Keys.Where(id => id < 0))
            {
                // Only new orders the server accepted are in serverIds. Their photos were sent or
                // re-saved under the server id in the loop above, so removing them now does not
                // lose a photo that is still unsent.
                dataService.Orders_DeleteNew(orderId);
            }
        }

        private async Task SendConfigsAsync()
        {
            // Alarm configurations are read for location 0 and sent as a single request carrying
            // all of them.
            List<AlarmsConfigLocal> alarms = dataService.Alarms_GetConfig(0);
            if (alarms.Count > 0)
            {
                var request = new AlarmsConfig
                {
                    num_alarms = alarms.Count,
                    alarms = MapClasses.Mapper.Map<List<AlarmsConfigLocal>, List<AlarmsInfo>>(alarms).ToArray()
                };
                var response = await CallAsync(() => RestRequests.PostPut<DefaultResponse, AlarmsConfig>(RestCommands.AlarmsConfig, request, PersistentData.GetToken()), true);
                // This runs only when the server answered, because CallAsync throws otherwise.
                // Changed is cleared in either case, and Pending is true only when the server
                // accepted the request.
                alarms.ForEach(alarm =>
                {
                    alarm.Changed = false;
                    alarm.Pending = response.result == ErrorCode.E_OK;
                });
                dataService.Alarms_SaveConfig(alarms);
            }

            List<DevicesConfigLocal> devices = dataService.Devices_GetChanged();
            if (devices.Count > 0)
            {
                var request = new ModulesConfig
                {
                    num_modules = devices.Count,
                    modules = MapClasses.Mapper.Map<List<DevicesConfigLocal>, List<ModulesInfo>>(devices).ToArray()
                };
                var response = await CallAsync(() => RestRequests.PostPut<DefaultResponse, ModulesConfig>(RestCommands.ModulesConfig, request, PersistentData.GetToken()), true);
                // Same rule as the alarms: Changed is cleared once answered, and Pending records
                // acceptance.
                devices.ForEach(device =>
                {
                    device.Changed = false;
                    device.Pending = response.result == ErrorCode.E_OK;
                });
                dataService.Devices_SaveConfig(devices, 0);
            }
        }

        private async Task FetchAsync(bool isForced)
        {
            var orders = await CallAsync(() => RestRequests.DeleteGet<OrdersListResponse>(RestCommands.OrdersList, PersistentData.GetToken(), ((int)GetOrdersMode.AllOrder).ToString()));
            if (orders.result == ErrorCode.E_OK)
            {
                // A null order list is taken as empty, so every unchanged server order held
                // locally is then removed.
                dataService.Orders_Create(orders);
                var serverIds = new HashSet<int>((orders.Orders ?? new OrdersInfo[0]).Select(order => order.OrderId));
                // Positive ids only, so new local orders (negative ids) and orders still waiting
                // to be sent (Changed) are kept even when the server does not list them.
                foreach (var order in dataService.Orders_GetAll().Where(order => order.OrderId > 0 && !order.Changed && !serverIds.Contains(order.OrderId)))
                {
                    dataService.Orders_DeleteNew(order.OrderId);
                }
            }

            // The catalogue is fetched when the caller forces it or when no local catalogue
            // exists.
            if (isForced || !dataService.Models_CheckLocal())
            {
                var models = await CallAsync(() => RestRequests.DeleteGet<ModelsListResponse>(RestCommands.BrandsList, PersistentData.GetToken()));
                if (models.result == ErrorCode.E_OK)
                {
                    dataService.Models_CreateLocal(models.models?.ToList());
                }
            }

            // the entity's defaults: alarms of location 0 and the configuration of module 0
            var alarms = await CallAsync(() => RestRequests.DeleteGet<AlarmsInfoResponse>(RestCommands.AlarmsListConfig, PersistentData.GetToken(), "0", "-"));
            if (alarms.result == ErrorCode.E_OK)
            {
                dataService.Alarms_EntitySaveConfig(alarms.alarms?.ToList());
            }
            var modules = await CallAsync(() => RestRequests.DeleteGet<ModulesInfoResponse>(RestCommands.ModulesListConfig, PersistentData.GetToken(), "0"));
            // The num_modules check guards the modules[0] index. Only the first module, the
            // entity's default, is stored.
            if (modules.result == ErrorCode.E_OK && modules.num_modules > 0)
            {
                dataService.Devices_EntitySaveConfig(MapClasses.Mapper.Map<DevicesConfigLocal>(modules.modules[0]));
            }
        }
    }
}
