/*
 * Prepares and stores device and alarm configuration for a location, converting between local
 * table rows and the view classes declared here. Both read paths ask the server first, save a
 * successful reply locally, and fall back to default entities from the data service when nothing
 * usable comes back. The option builders filter their choices by the reports mask from persistent
 * data and number the enabled ones from zero. Devices_GetConfig turns stored intervals into those
 * numbers, so an index only holds while the mask is unchanged. The save methods compare or merge
 * edits with stored rows and stamp the current user and UTC time on changed records.
 */
using FreezerReader.Communications;
using FreezerReader.LocalDb.Tables;
using static FreezerReader.DataTypes;

using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace FreezerReader.Models
{
    /// <summary>
    /// A communication interval choice. id is its position among the enabled options, value is the
    /// interval in minutes, and ToString returns the localized label.
    /// </summary>
    public class CommFreqOptions
    {
        public int id { get; set; }
        public int value { get; set; }
        public string option { get; set; }

        public override string ToString()
        {
            return option;
        }
    }

    /// <summary>
    /// A reading interval choice, numbered the same way as CommFreqOptions but with value in
    /// seconds.
    /// </summary>
    public class ReadFreqOptions
    {
        public int id { get; set; }
        public int value { get; set; }
        public string option { get; set; }

        public override string ToString()
        {
            return option;
        }
    }

    /// <summary>
    /// An alarm priority whose id is fixed at 1 or 2 by Alarms_GetPriorities; ToString returns its
    /// label.
    /// </summary>
    public class AlarmPriority
    {
        public int id { get; set; }
        public string priority { get; set; }

        public override string ToString()
        {
            return priority;
        }
    }

    /// <summary>
    /// View of one alarm configuration. Alarms_GetConfig pairs each flag with an image name, and
    /// Priority carries the local row's Live flag. Alarms_SaveConfig copies Active, Repeated,
    /// Priority and Changed back to the stored row.
    /// </summary>
    public class AlarmsConfigView
    {
        public int AlarmType { get; set; }

        public string AlarmName { get; set; }

        public bool Active { get; set; }

        public bool Repeated { get; set; }
        public string ImageRepeated { get; set; }

        public bool Priority { get; set; }
        public string ImagePriority { get; set; }

        public bool Pending { get; set; }
        public string ImagePending { get; set; }

        public string ImageState { get; set; }

        public DateTime LastChangedDate { get; set; }
        public int UserIdChanged { get; set; }
        public string UserNameChanged { get; set; }

        public bool Changed { get; set; }
    }
   
    /// <summary>
    /// View of a device configuration. The two index fields are positions in the lists from
    /// Devices_GetCommOptions and Devices_GetReadOptions. Either one is -1 when neither the stored
    /// interval nor its default is offered.
    /// </summary>
    public class DevicesConfigView
    {
        public TimeSpan CommTime { get; set; }

        public int CommFreqIndex { get; set; }
        public int ReadFreqIndex { get; set; }

        public int UserIdChanged { get; set; }
        public string UserNameChanged { get; set; }
        public string DateChanged { get; set; }
        public string Model { get; set; }
        public bool Changed { get; set; }
        public bool Pending { get; set; }
    }

    public class ConfigurationsModel : IConfigurationsModel
    {
        private readonly IDataAccess dataService;

        public ConfigurationsModel(IDataAccess dataAccess)
        {
            dataService = dataAccess;
        }
       
        /// <summary>
        /// Bits 0 to 7 of the reports mask each enable one interval, added in ascending order. Ids
        /// count only the enabled options: with a mask of 2 | 32, one hour gets id 0 and one day
        /// gets id 1. A mask with none of these bits yields an empty list.
        /// </summary>
        public List<CommFreqOptions> Devices_GetCommOptions()
        {
            int reportsMask = PersistentData.GetReportsMask();

            int index = 0;
            var listReports = new List<CommFreqOptions>();

            if ((reportsMask & 1) != 0)
            {
                CommFreqOptions commFreq24 = new CommFreqOptions()
                {
                    id = index++,
                    value = 24,
                    option = Resx.AppResources.optCommFreq_24_Minutes
                };
                listReports.Add(commFreq24);
            }

            if ((reportsMask & 2) != 0)
            {
                CommFreqOptions commFreq1 = new CommFreqOptions()
                {
                    id = index++,
                    value = 60,
                    option = Resx.AppResources.optCommFreq_1_Hour
                };
                listReports.Add(commFreq1);
            }

            if ((reportsMask & 4) != 0)
            {
                CommFreqOptions commFreq2 = new CommFreqOptions()
                {
                    id = index++,
                    value = 120,
                    option = Resx.AppResources.optCommFreq_2_Hours
                };
                listReports.Add(commFreq2);
            }

            if ((reportsMask & 8) != 0)
            {
                CommFreqOptions commFreq6 = new CommFreqOptions()
                {
                    id = index++,
                    value = 360,
                    option = Resx.AppResources.optCommFreq_6_Hours
                };
                listReports.Add(commFreq6);
            }

            if ((reportsMask & 16) != 0)
            {
                CommFreqOptions commFreq12 = new CommFreqOptions()
                {
                    id = index++,
                    value = 720,
                    option = Resx.AppResources.optCommFreq_12_Hours
                };
                listReports.Add(commFreq12);
            }

            if ((reportsMask & 32) != 0)
            {
                CommFreqOptions commFreq1Day = new CommFreqOptions()
                {
                    id = index++,
                    value = 1440,
                    option = Resx.AppResources.optCommFreq_1_Day
                };
                listReports.Add(commFreq1Day);
            }

            if ((reportsMask & 64) != 0)
            {
                CommFreqOptions commFreq1Week = new CommFreqOptions()
                {
                    id = index++,
                    value = 10080,
                    option = Resx.AppResources.optCommFreq_1_Week
                };
                listReports.Add(commFreq1Week);
            }

            if ((reportsMask & 128) != 0)
            {
                CommFreqOptions commFreqMonth = new CommFreqOptions()
                {
                    id = index++,
                    value = 43200,
                    option = Resx.AppResources.optCommFreq_1_Month
                };
                listReports.Add(commFreqMonth);
            }

            return listReports;
        }

        /// <summary>
        /// Uses the same scheme on bits 8 to 15, with values in seconds (60 per minute, 3600 per
        /// hour). These bits never affect the communication list, and bits 0 to 7 never affect this
        /// one.
        /// </summary>
        public List<ReadFreqOptions> Devices_GetReadOptions()
        {
            int reportsMask = PersistentData.GetReportsMask();

            int index = 0;
            var listReports = new List<ReadFreqOptions>();

            if ((reportsMask & 256) != 0)
            {
                ReadFreqOptions reportFreq1sec = new ReadFreqOptions()
                {
                    id = index++,
                    value = 1,
                    option = Resx.AppResources.optReadFreq_1_Second
                };
                listReports.Add(reportFreq1sec);
            }

            if ((reportsMask & 512) != 0)
            {
                ReadFreqOptions reportFreq1min = new ReadFreqOptions()
                {
                    id = index++,
                    value = 60,
                    option = Resx.AppResources.optReadFreq_1_Minute
                };
                listReports.Add(reportFreq1min);
            }

            if ((reportsMask & 1024) != 0)
            {
                ReadFreqOptions reportFreq3min = new ReadFreqOptions()
                {
                    id = index++,
                    value = 180,
                    option = Resx.AppResources.optReadFreq_3_Minutes
                };
                listReports.Add(reportFreq3min);
            }

            if ((reportsMask & 2048) != 0)
            {
                ReadFreqOptions reportFreq5min = new ReadFreqOptions()
                {
                    id = index++,
                    value = 300,
                    option = Resx.AppResources.optReadFreq_5_Minutes
                };
                listReports.Add(reportFreq5min);
            }

            if ((reportsMask & 4096) != 0)
            {
                ReadFreqOptions reportFreq15min = new ReadFreqOptions()
                {
                    id = index++,
                    value = 900,
                    option = Resx.AppResources.optReadFreq_15_Minutes
                };
                listReports.Add(reportFreq15min);
            }

            if ((reportsMask & 8192) != 0)
            {
                ReadFreqOptions reportFreq1hour = new ReadFreqOptions()
                {
                    id = index++,
                    value = 3600,
                    option = Resx.AppResources.optReadFreq_1_Hour
                };
                listReports.Add(reportFreq1hour);
            }

            if ((reportsMask & 16384) != 0)
            {
                ReadFreqOptions reportFreq6hour = new ReadFreqOptions()
                {
                    id = index++,
                    value = 21600,
                    option = Resx.AppResources.optReadFreq_6_Hours
                };
                listReports.Add(reportFreq6hour);
            }

            if ((reportsMask & 32768) != 0)
            {
                ReadFreqOptions reportFreq12hour = new ReadFreqOptions()
                {
                    id = index++,
                    value = 43200,
                    option = Resx.AppResources.optReadFreq_12_Hours
                };
                listReports.Add(reportFreq12hour);
            }

            return listReports;
        }

        /// <summary>
        /// A fixed list that no mask filters: id 1 is low priority and id 2 is high.
        /// </summary>
        public List<AlarmPriority> Alarms_GetPriorities()
        {
            var alarmPriorities = new List<AlarmPriority>()
            {
                new AlarmPriority  (){ id = 1, priority = Resx.AppResources.optPriLow },
                new AlarmPriority  (){ id = 2, priority = Resx.AppResources.optPriHigh }
            };

            return alarmPriorities;
        }

        /// <summary>
        /// Loads the device configuration for a location and module and converts it to the view. A
        /// good server reply replaces the stored configuration, and the first stored row is used.
        /// Otherwise a default entity is used, stamped with the current user and set to 1440 and
        /// 900; it is not saved here.
        /// </summary>
        public async Task<DevicesConfigView> Devices_GetConfig(long locationId, string moduleId)
        {
            DevicesConfigLocal deviceConfig = null;

            DevicesInfoResponse response = await ExecRestRequest.ExecAsync(
                () => {
                    return RestRequests.DeleteGet<DevicesInfoResponse>(RestCommands.DevicesListConfig,
                                                                       PersistentData.GetToken(), locationId.ToString(), moduleId);
                });

            if (response != null && response.result == ErrorCode.E_OK && response.num_devices > 0)
            {
                // Each device takes the model text of its first sensor, so every returned device
                // needs at least one sensor. num_devices must not exceed the length of the devices
                // array.
                var listConfig = MapClasses.Mapper.Map<List<DevicesConfigLocal>>(response.devices.ToList());
                for (int i = 0; i < response.num_devices; i++)
                {
                    listConfig[i].Model = response.devices[i].sensors[0].model_description;
                }
                dataService.Devices_SaveConfig(listConfig, locationId);
                // The row is read back from the data service after saving, so the view reflects
                // the store. FirstOrDefault can still return null, which sends control into the
                // default branch below.
                deviceConfig = dataService.Devices_GetConfig(locationId).FirstOrDefault();
            }

            if (deviceConfig == null)
            {
                deviceConfig = dataService.Devices_EntityGetConfig();
                deviceConfig.UserIdChanged = PersistentData.GetUserId();
                deviceConfig.UserNameChanged = PersistentData.GetUserName();
                deviceConfig.LocationId = locationId;
                deviceConfig.ConnectInterval = 1440;
                deviceConfig.ReadingInterval = 900;
            }

            DevicesConfigView deviceData = new DevicesConfigView
            {
                UserIdChanged = deviceConfig.UserIdChanged,
                UserNameChanged = deviceConfig.UserNameChanged,
                DateChanged = deviceConfig.LastChangedDate.ToString("d"),
                Model = deviceConfig.Model,
                Pending = deviceConfig.Pending,
            };

            // Looks for the option whose value equals the stored interval. While scanning, it
            // remembers the id of the 1440 option and uses it only when nothing matches. Example:
            // a stored 45 with one hour and one day enabled matches nothing, so the one-day id 1
            // is chosen. If 1440 is not enabled either, the index stays -1.
            int defaultFreqIndex = -1;
            deviceData.CommFreqIndex = defaultFreqIndex;
            foreach (var item in Devices_GetCommOptions())
            {
                if (item.value == deviceConfig.ConnectInterval)
                {
                    deviceData.CommFreqIndex = item.id;
                    break;
                }
                else if (item.value == 1440)
                {
                    defaultFreqIndex = item.id;
                }
            }
            if (deviceData.CommFreqIndex == -1)
                deviceData.CommFreqIndex = defaultFreqIndex;

            // Repeats the same lookup for the reading interval, falling back to the 900 option.
            int defaultReadIndex = -1;
            deviceData.ReadFreqIndex = defaultReadIndex;
            foreach (var item in Devices_GetReadOptions())
            {
                if (item.value == deviceConfig.ReadingInterval)
                {
                    deviceData.ReadFreqIndex = item.id;
                    break;
                }
                else if (item.value == 900)
                {
                    defaultReadIndex = item.id;
                }
            }
            if (deviceData.ReadFreqIndex == -1)
                deviceData.ReadFreqIndex = defaultReadIndex;

            // ConnectHour and ConnectMin become a time of day with zero seconds.
            deviceData.CommTime = new TimeSpan(deviceConfig.ConnectHour, deviceConfig.ConnectMin, 0);

            return deviceData;
        }

        /// <summary>
        /// Loads alarm configuration for a location and turns it into view rows. Server rows, when
        /// present, are saved and used. Otherwise default entities get the location, the given
        /// module and the current user, and are marked Changed. That flag passes into the view, and
        /// Alarms_SaveConfig then restamps those rows. moduleId only reaches the defaults, because
        /// the server request sends a dash in its place.
        /// </summary>
        public async Task<List<AlarmsConfigView>> Alarms_GetConfig(long locationId, string moduleId = null)
        {
            List<AlarmsConfigLocal> alarmsConfig = null;

            AlarmsInfoResponse response = await ExecRestRequest.ExecAsync(
                    () => {
                        return RestRequests.DeleteGet<AlarmsInfoResponse>(RestCommands.AlarmsListConfig,
                                                                          PersistentData.GetToken(), locationId.ToString(), "-");
                    });

            if (response != null)
            {
                if (response.result == ErrorCode.E_OK && response != null && response.num_alarms > 0)
                {
                    // The mapper converts every server alarm; num_alarms only decides whether the
                    // reply is used at all.
                    alarmsConfig = MapClasses.Mapper.Map<List<AlarmsConfigLocal>>(response.alarms.ToList());
                    dataService.Alarms_SaveConfig(alarmsConfig);
                }
            }

            if (alarmsConfig == null)
            {
                alarmsConfig = dataService.Alarms_EntityGetConfig();

                var userId = PersistentData.GetUserId();
                var userName = PersistentData.GetUserName();
                foreach (var alarmConfig in alarmsConfig)
                {
                    alarmConfig.LocationId = locationId;
                    alarmConfig.ModuleId = moduleId;
                    alarmConfig.UserIdChanged = userId;
                    alarmConfig.UserNameChanged = userName;
                    alarmConfig.Changed = true;
                }
            }
            
            // Alarm type t is shown only if bit t - 16 of the alarms mask is set. Subtraction
            // binds tighter than the shift, so type 18 tests the value 4.
            int alarmsMask = PersistentData.GetAlarmsMask();

            var alarmsList = new List<AlarmsConfigView>();
            foreach (var item in alarmsConfig)
            {
                if ((alarmsMask & (1 << item.Type - 16)) != 0)
                {
                    // Each flag picks one of two image names, except that a non-repeated alarm
                    // gets an empty image name.
                    AlarmsConfigView alarmData = new AlarmsConfigView
                    {
                        AlarmType = item.Type,
                        AlarmName = item.Description,

                        Active = item.Active,
                        ImageState = (item.Active ? "order_config" : "order_report"),

                        Priority = item.Live,
                        ImagePriority = (item.Live ? "order_live" : "order_delay"),

                        Repeated = item.Repeated,
                        ImageRepeated = (item.Repeated ? "order_repeat" : ""),

                        Pending = item.Pending,
                        ImagePending = (item.Pending ? "state_verifying" : "state_complete"),

                        LastChangedDate = item.LastChangedDate,
                        UserIdChanged = item.UserIdChanged,
                        UserNameChanged = item.UserNameChanged,

                        Changed = item.Changed
                    };

                    // Known types take a localized name; any other type keeps the description from
                    // the stored or server row.
                    switch ((AlarmsType) item.Type)
                    {
                        case AlarmsType.MOTION_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblMotion;
                            break;
                        case AlarmsType.MAGNET_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblMagnet;
                            break;
                        case AlarmsType.REVERSE_FLOW_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblReverseFlow;
                            break;
                        case AlarmsType.OVERFLOW_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblOverflow;
                            break;
                        case AlarmsType.UNDERFLOW_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblUnderflow;
                            break;
                        case AlarmsType.CONTINUOUS_FLOW_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblContinuousFlow;
                            break;
                        case AlarmsType.CONSTANT_FLOW_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblConstantFlow;
                            break;
                        case AlarmsType.THRESHOLD_LIMIT_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblThreshold;
                            break;
                        case AlarmsType.POWER_FAIL_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblPowerFail;
                            break;
                        case AlarmsType.NO_FLOW_DETECTED:
                            alarmData.AlarmName = Resx.AppResources.lblNoFlow;
                            break;
                    }

                    alarmsList.Add(alarmData);
                }
            }

            return alarmsList;
        }

        /// <summary>
        /// Writes the device configuration only when none is stored or when the hour, minute or
        /// either interval differs, so an identical save does nothing. Only the Hours and Minutes
        /// of commHours are used; any days or seconds in it are ignored.
        /// </summary>
        public void Devices_SaveConfig(long locationId, TimeSpan commHours, int commFreq, int readFreq)
        {
            var deviceConfig = dataService.Devices_GetConfig(locationId).FirstOrDefault();

            bool changed = (deviceConfig == null);
            if (deviceConfig != null)
            {
                changed = (deviceConfig.ConnectHour != commHours.Hours ||
                           deviceConfig.ConnectMin != commHours.Minutes ||
                           deviceConfig.ConnectInterval != commFreq || 
                           deviceConfig.ReadingInterval != readFreq);
            }

            if (changed)
            {
                // The new row keeps the stored module id, which is null when nothing was stored.
                // It is marked Active and Changed and stamped with the current user and UTC time.
                var deviceData = new DevicesConfigLocal
                {
                    Active = true,
                    Changed = changed,
                    ConnectHour = (byte)commHours.Hours,
                    ConnectMin = (byte)commHours.Minutes,
                    LocationId = locationId,
                    ConnectInterval = commFreq,
                    ReadingInterval = readFreq,
                    ModuleId = deviceConfig?.ModuleId
                };
                deviceData.UserIdChanged = PersistentData.GetUserId();
                deviceData.UserNameChanged = PersistentData.GetUserName();
                deviceData.LastChangedDate = DateTime.UtcNow;
                deviceData.Changed = true;
                var listDevices = new List<DevicesConfigLocal>();
                listDevices.Add(deviceData);
                dataService.Devices_SaveConfig(listDevices, 0);
            }
        }

        /// <summary>
        /// Merges edited alarm views into the stored configuration for a location, seeding it from
        /// the default entities when nothing is stored. Views are matched to rows by alarm type. A
        /// view with no matching row is skipped, and rows without a view are still saved,
        /// unchanged.
        /// </summary>
        public void Alarms_SaveConfig(long locationId, List<AlarmsConfigView> alarmsList)
        {
            var config = dataService.Alarms_GetConfig(locationId);
            if (config.Count == 0)
                config = dataService.Alarms_EntityGetConfig().Select(a => { a.LocationId = locationId; return a; }).ToList();

            foreach (var localAlarm in alarmsList)
            {
                var alarmConfig = config.
                                        FirstOrDefault((a) => a.Type == localAlarm.AlarmType);
                if (alarmConfig != null)
                {
                    alarmConfig.Active = localAlarm.Active;
                    alarmConfig.Repeated = localAlarm.Repeated;
                    alarmConfig.Live = localAlarm.Priority;
                    alarmConfig.Changed = localAlarm.Changed;
                    // Only rows whose view is marked changed get the current user and UTC time;
                    // the others keep their previous stamp.
                    if (alarmConfig.Changed)
                    {
                        alarmConfig.UserIdChanged = PersistentData.GetUserId();
                        alarmConfig.UserNameChanged = PersistentData.GetUserName();
                        alarmConfig.LastChangedDate = DateTime.UtcNow;
                    }
                }
            }
            
            dataService.Alarms_SaveConfig(config.ToList());
        }
    }
}
