// Stands in for the FreezerReader backend's database: the records seed.json holds and the requests change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace FreezerServer
{
    public class Entity { public int entity_id; public string entity, registration_code; }

    public class User
    {
        public int user_id, entity_id, profile_id, alarms_mask, reports_mask;
        public string username, password, name, profile, language;
    }

    public class Model { public int model_id, brand_id; public string model, brand; public decimal const_conv; public byte decimal_places; }

    // a module's reporting configuration (also the entity default); pending until the module applies it
    public class Module
    {
        public string module_id;
        public int model_id = 200, count_interval = 900, comm_interval = 1440, user_id;
        public short connect_hour = -1;
        public string userName;
        public double installed_days_ago;
        public decimal base_temp = -18, amplitude = 1, battery_level = 3.6m;
        public DateTime Installed, Updated, PendingUntil;
    }

    public class AlarmConfig
    {
        public long location_id;
        public byte type_id;
        public string type, user_name;
        public ulong period;
        public uint counter;
        public int threshold, user_id;
        public bool active, repeat, report, live;
        public double days_ago;
        public DateTime Updated, PendingUntil;
    }

    public class Location
    {
        public long LocationId;
        public int entity_id, ZoneId;
        public string StreetName, Building, Floor, Locality, ZipCode, Country;
        public decimal Latitude, Longitude;
        public Module module;
    }

    public class Address { public string StreetName, Building, Locality, ZipCode, Country; public decimal Latitude, Longitude; }

    public class Order
    {
        public int OrderId, AssignedTo;
        public short TypeId, StatusId, Priority;
        public long LocationId;
        public string ModuleId, Notes;
        public long? Reading;
        public double assigned_days_ago, due_days;
        public DateTime AssignedDate, UpdateDate, DueDate;
    }

    public class Alarm
    {
        public long location_id;
        public byte type_id;
        public string type, module_id, notes, manager;
        public bool processed, live;
        public double hours_ago;
        public DateTime Date;
    }

    public class Photo { public int order_id; public string name, data; }

    public class State
    {
        public List<Entity> entities;
        public List<User> users;
        public List<Model> models;
        public Module module_defaults;
        public List<AlarmConfig> alarm_defaults, alarm_configs;
        public List<Location> locations;
        public List<Address> addresses;
        public List<Order> orders;
        public List<Alarm> alarms;
        public List<Photo> photos;

        // seed times are relative to the server's start
        public static State Load(string file)
        {
            var state = JsonConvert.DeserializeObject<State>(File.ReadAllText(file));
            DateTime now = DateTime.Now, utc = DateTime.UtcNow;
            state.module_defaults.Updated = now;
            foreach (var location in state.locations)
            {
                if (location.module != null)
                {
                    location.module.Installed = now.AddDays(-location.module.installed_days_ago);
                    location.module.Updated = location.module.Installed;
                }
            }
            foreach (var config in state.alarm_defaults) config.Updated = now;
            foreach (var config in state.alarm_configs) config.Updated = now.AddDays(-config.days_ago);
            foreach (var order in state.orders)
            {
                order.AssignedDate = utc.AddDays(-order.assigned_days_ago);
                order.UpdateDate = order.AssignedDate;
                order.DueDate = utc.AddDays(order.due_days);
                order.ModuleId ??= state.locations.Find(l => l.LocationId == order.LocationId)?.module?.module_id;
            }
            foreach (var alarm in state.alarms)
            {
                var date = now.AddHours(-alarm.hours_ago);
                alarm.Date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
                alarm.module_id ??= state.locations.Find(l => l.LocationId == alarm.location_id)?.module?.module_id;
            }
            return state;
        }
    }
}
