/*
 * Contracts of the models behind the alarms, login, new-install and configuration pages. Each
 * turns local database and server data into the lists and view objects those pages show.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

namespace FreezerReader.Models
{
    public interface IAlarmsModel
    {
        Task<List<AlarmsLocal>> GetAlarmsAsync(bool isForced = false);
        Task<List<AlarmsLocal>> GetAlarmsByLocationAsync(long? locationId, bool isForced = false);
        List<DisplayAlarms> GetDisplayListAlarms(List<AlarmsLocal> alarms);
    }

    public interface ILoginModel
    {
        /// <summary>
        /// ExecRestRequest calls this with two nulls on a LoginModel built with nulls to log in
        /// again with the stored credentials. It counts an exception or any result other than E_OK
        /// as a failed login.
        /// </summary>
        Task<ErrorCode> ExecLoginAsync(string username, string password);
        void DeleteLocalModels();
    }

    public interface INewInstallModel
    {
        Task<LocationsInfoResponse> SearchLocationAsync(long locationId, string moduleId);
        string CreateNewOrder(OrdersConfigLocal order);
    }

    public interface IConfigurationsModel
    {
        List<CommFreqOptions> Devices_GetCommOptions();
        List<ReadFreqOptions> Devices_GetReadOptions();
        List<AlarmPriority> Alarms_GetPriorities();
        Task<DevicesConfigView> Devices_GetConfig(long locationId, string moduleId);
        Task<List<AlarmsConfigView>> Alarms_GetConfig(long locationId, string moduleId = null);
        /// <summary>
        /// commHours, commFreq and readFreq are the values chosen for the location's device; they
        /// are stored by location id.
        /// </summary>
        void Devices_SaveConfig(long locationId, TimeSpan commHours, int commFreq, int readFreq);
        void Alarms_SaveConfig(long locationId, List<AlarmsConfigView> alarmsList);
    }
}
