/*
 * Fetches alarm records from the server through the REST layer, expands each into one local row
 * per alarm type, and turns local rows into display items for the UI. GetAlarmsAsync and
 * GetAlarmsByLocationAsync both build their lists through InsertAlarmLocation. Only the
 * by-location call saves its result through the data service. GetDisplayListAlarms accepts any
 * list of local rows, so it can take the output of either fetch.
 */
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

using System;
using System.Globalization;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Events;

using Android.App;
using Android.Content;
using Android.Preferences;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace FreezerReader.Models
{
    public class AlarmsModel : IAlarmsModel
    {
        private readonly IDataAccess dataService;
        private readonly IServerSynch serverService;
        private readonly IEventAggregator AggregatorService;

        public AlarmsModel(IDataAccess dataAccess, IServerSynch serverComm, IEventAggregator eventAggregator)
        {
            dataService = dataAccess;
            serverService = serverComm;
            AggregatorService = eventAggregator;
        }

        /// <summary>
        /// Expands one server alarm into one row per entry in its alarms list, all sharing
        /// location, module, date and flags, so an alarm with three type entries yields three rows.
        /// If the date matches neither format below, the whole alarm is dropped without an error,
        /// and the caller simply gets fewer rows.
        /// </summary>
        private void InsertAlarmLocation(ref List<AlarmsLocal> alarmsLocal, AlarmsDetails alarm)
        {
            // Invariant culture makes parsing independent of the device locale. Both formats put
            // the day before the month, and the plain format is tried before the one with seconds
            // and milliseconds.
            if (!DateTime.TryParseExact(alarm.date_time, "dd/MM/yyyy HH:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date_time) &&
                !DateTime.TryParseExact(alarm.date_time, "dd/MM/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out date_time))
                return;

            foreach (AlarmsTypes alarmType in alarm.alarms)
            {
                alarmsLocal.Add(new AlarmsLocal
                {
                    LocationId = alarm.location_id,
                    ModuleId = alarm.module_id,
                    Manager = alarm.manager,
                    Type = alarmType.type_id,
                    Description = alarmType.type,
                    Date = date_time,
                    BatteryLevel = alarm.battery_level,
                    Processed = (bool)alarm.processed,
                    Live = (bool)alarm.live,
                    Notes = alarm.notes,
                });
            }
        }

        /// <summary>
        /// Builds the recent alarm list across locations. A forced call queries from a fixed early
        /// start. Otherwise the window opens thirty days before the last stored connection and
        /// closes now. Both bounds are sent as dd-MM-yyyy HH:mm strings, and nothing is saved
        /// locally.
        /// </summary>
        public async Task<List<AlarmsLocal>> GetAlarmsAsync(bool isForced = false)
        {
            DateTime dateInitial = isForced ? new DateTime(2017, 1, 1, 0, 0, 0) : PersistentData.LastConnection.AddDays(-30);
            DateTime dateFinal = DateTime.Now;

            List<AlarmsLocal> alarmsLocal = new List<AlarmsLocal>();

            AlarmsListResponse response = await ExecRestRequest.ExecAsync(
                () =>
                {
                    return RestRequests.DeleteGet<AlarmsListResponse>(RestCommands.AlarmsList,
                                                                      PersistentData.GetToken(), "-", "-", "-", "-", "-", "-",
                                                                      dateInitial.ToString("dd-MM-yyyy HH:mm"),
                                                                      dateFinal.ToString("dd-MM-yyyy HH:mm"),
                                                                      "1", "10"
                                                        );
                });

            if (response != null)
            {
                // Keeps only the first alarm of each run of consecutive alarms with the same
                // location. With locations 5, 5, 7, 5 the rows come from the first, third and
                // fourth alarms. The loop is bounded by num_alarms, so that count must not exceed
                // the length of the alarms array.
                if (response.result == ErrorCode.E_OK && response != null && response.num_alarms > 0)
                {
                    AlarmsDetails currentAlarm = response.alarms[0];

                    InsertAlarmLocation(ref alarmsLocal, currentAlarm);

                    for (int i = 1; i < response.num_alarms; i++)
                    {
                        AlarmsDetails alarm = response.alarms[i];
                        if (currentAlarm.location_id != alarm.location_id)
                        {
                            InsertAlarmLocation(ref alarmsLocal, alarm);
                        }
                        currentAlarm = alarm;
                    }
                }
            }

            return alarmsLocal;
        }

        /// <summary>
        /// Lists alarms for one location, inserts every returned alarm without the run filtering
        /// used by GetAlarmsAsync, and saves the rows locally. Saving happens on any E_OK result,
        /// even when no rows were produced. On a null or failed response nothing is saved and an
        /// empty list is returned.
        /// </summary>
        public async Task<List<AlarmsLocal>> GetAlarmsByLocationAsync(long? locationId, bool isForced = false)
        {
            List<AlarmsLocal> alarmsLocal = new List<AlarmsLocal>();

            AlarmsListResponse response = await ExecRestRequest.ExecAsync(
                () =>
                {
                    return RestRequests.DeleteGet<AlarmsListResponse>(RestCommands.AlarmsList,
                                                                      PersistentData.GetToken(), locationId.ToString(), "-", "-", "-", "-", "-", "-", "-",
                                                                      "1", "10"
                                                        );
                });

            if (response != null)
            {
                if (response.result == ErrorCode.E_OK)
                {
                    foreach (AlarmsDetails alarm in response.alarms)
                    {
                        InsertAlarmLocation(ref alarmsLocal, alarm);
                    }
                    dataService.Alarms_Save(alarmsLocal);
                }
            }

            return alarmsLocal;
        }

        /// <summary>
        /// Maps local rows one to one into display items, keeping their order. Processed rows are
        /// coloured green and the rest red. Missing notes show an ellipsis, and Changed starts
        /// false on every item.
        /// </summary>
        public List<DisplayAlarms> GetDisplayListAlarms(List<AlarmsLocal> alarms)
        {
            List<DisplayAlarms> displayAlarms = new List<DisplayAlarms>();

            foreach (AlarmsLocal alarm in alarms)
            {
                DisplayAlarms display = new DisplayAlarms
                {
                    ModuleId = alarm.ModuleId,
                    LocationId = alarm.LocationId,
                    AlarmType = alarm.Type,
                    AlarmName = alarm.Description,
                    Date = alarm.Date,
                    Manager = alarm.Manager,
                    BatteryLevel = alarm.BatteryLevel.ToString(),

                    Processed = alarm.Processed,
                    Live = alarm.Live,

                    Changed = false,
                    Notes = alarm.Notes ?? "...",

                    AlarmColor = alarm.Processed ? "GREEN" : "RED"
                };
                                
                // Only four alarm types get an image here. Power fail detected and cleared share
                // one image and differ only by status. Any other type leaves AlarmImage and
                // AlarmStatus unset.
                switch ((AlarmsType) display.AlarmType)
                {
                    case AlarmsType.MOTION_DETECTED:
                        display.AlarmImage = "alarm_motion";
                        break;

                    case AlarmsType.THRESHOLD_LIMIT_DETECTED:
                        display.AlarmImage = "alarm_limits";
                        break;

                    case AlarmsType.POWER_FAIL_DETECTED:
                        display.AlarmImage = "alarm_power";
                        display.AlarmStatus = "state_pending";
                        break;

                    case AlarmsType.POWER_FAIL_CLEARED:
                        display.AlarmImage = "alarm_power";
                        display.AlarmStatus = "state_complete";
                        break;
                }

                displayAlarms.Add(display);
            }

            return displayAlarms;
        }
    }
}
