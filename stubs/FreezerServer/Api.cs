// Stands in for the FreezerReader backend's REST API: every answer computed from State and the request.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace FreezerServer
{
    /// <summary>
    /// Handle picks a handler by HTTP method and command, giving null for an unknown pair, and runs
    /// it under a lock after storing the route arguments and, except for UsersLogin, the user of an
    /// unexpired token (otherwise result 100 or 101). Handlers read these shared fields through
    /// Arg, Loc and Sees, which limit locations to the user's entity and, for profiles above 2,
    /// orders to the user's own. Handlers reply with JObjects holding a numeric result, and JSON,
    /// format, cast, argument and overflow errors become 491. Readings are generated from the
    /// module's install time, count_interval and a daily sine wave.
    /// </summary>
    public class Api
    {
        const string DateFormat = "dd/MM/yyyy HH:mm:ss";
        static readonly string[] argDateFormats = { "dd-MM-yyyy HH:mm:ss.fff", "dd-MM-yyyy HH:mm:ss", "dd-MM-yyyy HH:mm", "dd-MM-yyyy HH", "dd-MM-yyyy", "dd/MM/yyyy HH:mm:ss.fff" };

        readonly State state;
        readonly object gate = new object();
        readonly Dictionary<string, (User User, DateTime Expires)> tokens = new Dictionary<string, (User, DateTime)>();
        readonly Dictionary<(int, int), int> newOrders = new Dictionary<(int, int), int>();   // (user, phone's negative id) -> id given
        readonly int tokenSeconds = Env("FREEZER_TOKEN_SECONDS", 300), applySeconds = Env("FREEZER_APPLY_SECONDS", 60), blockSize = 4096;
        string[] args;
        User user;

        public Api(State seeded)
        {
            state = seeded;
        }

        public object Handle(string method, string command, string[] arguments, string token, byte[] body)
        {
            Func<object> handler = (method, command) switch
            {
                ("POST", "UsersLogin") => () => Login(Json(body)),
                ("GET", "OrdersList") => OrdersList,
                ("GET", "OrdersListReport") => OrdersListReport,
                ("POST", "OrdersConfig") => () => OrdersConfig(Json(body)),
                ("DELETE", "OrdersClear") => OrdersClear,
                ("GET", "BrandsList") => BrandsList,
                ("GET", "LocationsInfo") => LocationsInfo,
                ("GET", "PhotosList") => PhotosList,
                ("GET", "PhotosInfo") => PhotosInfo,
                ("POST", "PhotosCreate") => () => PhotosCreate(body),
                ("GET", "AlarmsList") => AlarmsList,
                ("POST", "AlarmsInfoConfig") => () => AlarmsInfoConfig(Json(body)),
                ("GET", "AlarmsListConfig") => AlarmsListConfig,
                ("POST", "AlarmsConfig") => () => AlarmsConfig(Json(body)),
                ("GET", "ModulesListConfig") => ModulesListConfig,
                ("POST", "ModulesConfig") => () => ModulesConfig(Json(body)),
                ("GET", "DevicesListConfig") => DevicesListConfig,
                ("GET", "DevicesRead") => DevicesRead,
                ("GET", "GetAddressByPos") => AddressByPos,
                ("GET", "GetPosByAddress") => PosByAddress,
                _ => null
            };
            if (handler == null)
            {
                return null;
            }
            lock (gate)
            {
                args = arguments;
                if (command != "UsersLogin")
                {
                    if (!tokens.TryGetValue(token ?? "", out var session))
                    {
                        return Reply(100);
                    }
                    if (session.Expires < DateTime.UtcNow)
                    {
                        return Reply(101);
                    }
                    user = session.User;
                }
                try
                {
                    return handler();
                }
                catch (Exception e) when (e is Newtonsoft.Json.JsonException || e is FormatException || e is InvalidCastException || e is ArgumentException || e is OverflowException)
                {
                    return Reply(491);
                }
            }
        }

        #region Users and orders
        object Login(JObject request)
        {
            var found = state.users.Find(u => u.username == (string)request["username"] && u.password == (string)request["password"]);
            if (found == null)
            {
                return Reply(110);
            }
            string entity = (string)request["entity_id"];
            if (!string.IsNullOrEmpty(entity) && entity != found.entity_id.ToString())
            {
                return Reply(471);
            }
            string token = Guid.NewGuid().ToString("N");
            tokens[token] = (found, DateTime.UtcNow.AddSeconds(tokenSeconds));
            return Reply(200, new
            {
                token, entity_id = found.entity_id.ToString(), language = (string)request["language"] ?? found.language, found.user_id, found.name,
                found.profile_id, found.profile, found.alarms_mask, found.reports_mask
            });
        }

        object OrdersList()
        {
            var orders = state.orders.Where(Sees).Where(o => Arg(0) != "1" || o.StatusId == 1 || o.StatusId == 3).OrderBy(o => o.OrderId);
            var page = Page(orders, 1, 2).Select(OrderInfo).ToArray();
            return Reply(200, new { OrdersCount = page.Length, Orders = page });
        }

        object OrdersListReport()
        {
            var rows = state.users.Where(u => u.entity_id == user.entity_id && u.profile_id == 3 && (user.profile_id <= 2 || u.user_id == user.user_id))
                .Select(u =>
                {
                    var orders = state.orders.Where(o => o.AssignedTo == u.user_id).ToList();
                    int done = orders.Count(o => o.StatusId == 4);
                    return new { UserId = u.user_id, FullName = u.name, TotalOrders = orders.Count, CompletedOrders = done, CompleteStatistic = Percent(done, orders.Count) };
                }).ToArray();
            return Reply(200, new { GlobalStatistic = Percent(rows.Sum(r => r.CompletedOrders), rows.Sum(r => r.TotalOrders)), Data = rows });
        }

        object OrdersConfig(JObject request)
        {
            int result = 200, lastId = 0;
            foreach (var item in request["Orders"] ?? new JArray())
            {
                var local = item["Local"] as JObject ?? new JObject();
                int id = item.Value<int>("OrderId");
                short typeId = item.Value<short>("TypeId"), statusId = item.Value<short>("StatusId");
                string module = (string)local["ModuleId"];
                long localId = Math.Abs((long?)local["LocationId"] ?? 0);
                Order order = id > 0 ? state.orders.Find(o => o.OrderId == id && Sees(o)) : null;
                var location = Loc(order?.LocationId ?? localId);
                if (id > 0 && order == null)
                {
                    result = 490;
                    continue;
                }
                if (statusId < 1 || statusId > 4 || (order == null && (typeId < 1 || typeId > 4)))
                {
                    result = 491;
                    continue;
                }
                if (location == null && (typeId != 1 || localId == 0 || state.locations.Any(l => l.LocationId == localId)))
                {
                    result = 467;
                    continue;
                }
                if (!string.IsNullOrEmpty(module) && state.locations.Any(l => l.module?.module_id == module && l != location))
                {
                    result = 472;
                    continue;
                }
                if (location == null)
                {
                    location = new Location
                    {
                        LocationId = localId, entity_id = user.entity_id, StreetName = (string)local["StreetName"],
                        Building = (string)local["Building"], Floor = (string)local["Floor"], Locality = (string)local["Locality"], ZipCode = (string)local["ZipCode"],
                        Country = (string)local["Country"], Latitude = (decimal?)local["Latitude"] ?? 0, Longitude = (decimal?)local["Longitude"] ?? 0
                    };
                    state.locations.Add(location);
                }
                if (order == null)
                {
                    order = new Order
                    {
                        OrderId = state.orders.Max(o => o.OrderId) + 1, TypeId = typeId, Priority = item.Value<short>("Priority"), AssignedTo = user.user_id,
                        LocationId = location.LocationId, AssignedDate = DateTime.UtcNow, DueDate = (DateTime?)item["DueDate"] ?? DateTime.UtcNow.AddDays(3)
                    };
                    state.orders.Add(order);
                    newOrders[(user.user_id, id)] = order.OrderId;
                }
                order.StatusId = statusId;
                order.Notes = (string)item["Notes"];
                order.UpdateDate = DateTime.UtcNow;
                order.ModuleId = string.IsNullOrEmpty(module) ? order.ModuleId : module;
                order.Reading = (long?)local.SelectToken("Config.sensors[0].local_read") ?? order.Reading;
                if (statusId >= 2 && order.TypeId == 4)
                {
                    location.module = null;
                }
                else if (statusId >= 2 && order.TypeId != 2 && !string.IsNullOrEmpty(order.ModuleId) && location.module?.module_id != order.ModuleId)
                {
                    var defaults = state.module_defaults;
                    location.module ??= new Module { count_interval = defaults.count_interval, comm_interval = defaults.comm_interval, connect_hour = defaults.connect_hour };
                    location.module.module_id = order.ModuleId;
                    location.module.Installed = location.module.Updated = DateTime.Now;
                    location.module.user_id = user.user_id;
                    location.module.userName = user.username;
                }
                lastId = order.OrderId;
            }
            return Reply(result, new { OrderId = lastId });
        }

        object OrdersClear()
        {
            var order = state.orders.Find(o => o.OrderId.ToString() == Arg(0) && Sees(o));
            if (order == null || order.StatusId == 4)
            {
                return Reply(490);
            }
            state.orders.Remove(order);
            state.photos.RemoveAll(p => p.order_id == order.OrderId);
            return Reply(200);
        }

        object OrderInfo(Order order)
        {
            var location = state.locations.Find(l => l.LocationId == order.LocationId);
            return new
            {
                order.OrderId, order.TypeId, order.StatusId, order.Priority, order.AssignedTo, AssignedName = state.users.Find(u => u.user_id == order.AssignedTo)?.name,
                AssignedDate = (DateTime?)order.AssignedDate, UpdateDate = (DateTime?)order.UpdateDate, DueDate = (DateTime?)order.DueDate, order.Notes,
                Local = LocalInfo(location, order.ModuleId, location.module?.model_id ?? 200, order.Reading, order.UpdateDate.ToLocalTime()),
                Photos = state.photos.Where(p => p.order_id == order.OrderId).Select(p => p.name).ToArray()
            };
        }

        object LocalInfo(Location location, string moduleId, int modelId, long? reading, DateTime readDate)
        {
            var model = state.models.Find(m => m.model_id == modelId);
            var sensor = new
            {
                sensor_id = 32, sensor = "Temperature", module_id = moduleId, model_id = modelId, model = model?.model, model?.brand_id, model?.brand,
                local_read = reading, cr_date = readDate.ToString(DateFormat, CultureInfo.InvariantCulture)
            };
            return new
            {
                location.LocationId, location.ZoneId, location.Latitude, location.Longitude, location.StreetName, location.Building, location.Floor,
                location.Locality, location.ZipCode, location.Country, ModuleId = moduleId, Config = new { num_sensors = 1, sensors = new[] { sensor } }
            };
        }

        object BrandsList()
        {
            return Reply(200, new { models = state.models });
        }

        object LocationsInfo()
        {
            var location = FindLocation(out int error);
            if (location == null)
            {
                return Reply(error);
            }
            var module = location.module;
            return Reply(200, new { Local = LocalInfo(location, module?.module_id, module?.model_id ?? 200, null, module?.Installed ?? DateTime.Now) });
        }
        #endregion

        #region Photos
        object PhotosList()
        {
            var order = state.orders.Find(o => o.OrderId.ToString() == Arg(0) && Sees(o));
            if (order == null)
            {
                return Reply(490);
            }
            var photos = state.photos.Where(p => p.order_id == order.OrderId).Select(p =>
            {
                int size = Convert.FromBase64String(p.data).Length;
                return new { Photo = p.name, Path = "/orders/" + p.order_id, NumBlocks = (size + blockSize - 1) / blockSize };
            }).ToArray();
            return Reply(200, new { NumPhotos = photos.Length, Photos = photos });
        }

        object PhotosInfo()
        {
            var photo = state.photos.Find(p => p.name == Arg(0) && "/orders/" + p.order_id == Arg(1) && state.orders.Any(o => o.OrderId == p.order_id && Sees(o)));
            if (photo == null)
            {
                return Reply(490);
            }
            byte[] data = Convert.FromBase64String(photo.data);
            int block = int.Parse(Arg(2) ?? "1"), offset = (block - 1) * blockSize;
            if (block < 1 || offset >= data.Length)
            {
                return Reply(491);
            }
            byte[] part = data.Skip(offset).Take(blockSize).ToArray();
            return Reply(200, new { NumBytes = part.Length, Data = part });
        }

        object PhotosCreate(byte[] body)
        {
            int id = int.Parse(Arg(0) ?? "0");
            if (id < 0 && newOrders.TryGetValue((user.user_id, id), out int given))
            {
                id = given;
            }
            var order = state.orders.Find(o => o.OrderId == id && Sees(o));
            string name = Path.GetFileName(Arg(2) ?? "");
            if (order == null || name == "" || body.Length == 0)
            {
                return Reply(order == null ? 490 : 491);
            }
            state.photos.RemoveAll(p => p.order_id == id && p.name == name);
            state.photos.Add(new Photo { order_id = id, name = name, data = Convert.ToBase64String(body) });
            return Reply(200);
        }
        #endregion

        #region Alarms and configurations
        object AlarmsList()
        {
            long.TryParse(Arg(0), out long locationId);
            DateTime from = ArgDate(6) ?? DateTime.MinValue, to = ArgDate(7) ?? DateTime.MaxValue;
            var alarms = state.alarms.Where(a => Loc(a.location_id) != null && (locationId == 0 || a.location_id == locationId)
                    && (Arg(1) == null || a.module_id == Arg(1)) && a.Date >= from && a.Date <= to)
                .GroupBy(a => a.location_id).OrderByDescending(g => g.Max(a => a.Date)).SelectMany(g => g.OrderByDescending(a => a.Date));
            var page = Page(alarms, 8, 9).Select(a => new
            {
                a.location_id, a.module_id, date_time = a.Date.ToString("dd/MM/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture), a.notes, a.manager,
                battery_level = Loc(a.location_id).module?.battery_level, a.live, a.processed, alarms = new[] { new { a.type_id, a.type } }
            }).ToArray();
            return Reply(200, new { num_alarms = page.Length, alarms = page });
        }

        object AlarmsInfoConfig(JObject request)
        {
            int result = 200;
            foreach (var item in request["alarms"] ?? new JArray())
            {
                var date = ParseDate((string)item["date_time"]);
                var alarm = state.alarms.Find(a => a.location_id == item.Value<long>("location_id") && a.type_id == item.Value<byte>("type_id")
                    && Loc(a.location_id) != null && date != null && Math.Abs((a.Date - date.Value).TotalSeconds) < 1);
                if (alarm == null)
                {
                    result = 467;
                    continue;
                }
                alarm.processed = (bool?)item["processed"] ?? alarm.processed;
                alarm.notes = (string)item["notes"] ?? alarm.notes;
            }
            return Reply(result);
        }

        object AlarmsListConfig()
        {
            IEnumerable<AlarmConfig> configs = state.alarm_defaults;
            Location location = null;
            if (Arg(0) != null && Arg(0) != "0" || Arg(1) != null)
            {
                location = FindLocation(out int error);
                if (location == null)
                {
                    return Reply(error);
                }
                configs = state.alarm_configs.Where(c => c.location_id == location.LocationId);
            }
            var alarms = configs.Select(c => new
            {
                location_id = location?.LocationId ?? 0, module_id = location?.module?.module_id, c.type_id, c.type, c.period, c.counter, c.threshold,
                c.active, c.repeat, c.report, c.live, processed = false, pending = c.PendingUntil > DateTime.Now, c.user_id, c.user_name,
                config_date = c.Updated.ToString(DateFormat, CultureInfo.InvariantCulture)
            }).ToArray();
            return Reply(200, new { num_alarms = alarms.Length, alarms });
        }

        object AlarmsConfig(JObject request)
        {
            int result = 200;
            foreach (var item in request["alarms"] ?? new JArray())
            {
                var location = Loc(item.Value<long>("location_id"));
                if (location == null)
                {
                    result = 467;
                    continue;
                }
                byte type = item.Value<byte>("type_id");
                var config = state.alarm_configs.Find(c => c.location_id == location.LocationId && c.type_id == type);
                if (config == null)
                {
                    config = new AlarmConfig { location_id = location.LocationId, type_id = type };
                    state.alarm_configs.Add(config);
                }
                config.type = (string)item["type"] ?? config.type ?? state.alarm_defaults.Find(c => c.type_id == type)?.type;
                config.period = (ulong?)item["period"] ?? config.period;
                config.counter = (uint?)item["counter"] ?? config.counter;
                config.threshold = (int?)item["threshold"] ?? config.threshold;
                config.active = (bool?)item["active"] ?? config.active;
                config.repeat = (bool?)item["repeat"] ?? config.repeat;
                config.report = (bool?)item["report"] ?? config.report;
                config.live = (bool?)item["live"] ?? config.live;
                config.user_id = user.user_id;
                config.user_name = user.username;
                config.Updated = DateTime.Now;
                config.PendingUntil = config.Updated.AddSeconds(applySeconds);
            }
            return Reply(result);
        }

        object ModulesListConfig()
        {
            Module module = state.module_defaults;
            if (Arg(0) != null && Arg(0) != "0")
            {
                module = LocOfModule(Arg(0))?.module;
                if (module == null)
                {
                    return Reply(472);
                }
            }
            return Reply(200, new { num_modules = 1, modules = new[] { ModuleInfo(module) } });
        }

        object ModulesConfig(JObject request)
        {
            int result = 200;
            foreach (var item in request["modules"] ?? new JArray())
            {
                long id = (long?)item["location_id"] ?? 0;
                string moduleId = (string)item["module_id"];
                var location = id != 0 ? Loc(id) : LocOfModule(moduleId);
                if (location?.module == null)
                {
                    result = location == null ? 467 : 472;
                    continue;
                }
                var module = location.module;
                module.count_interval = (int?)item["count_interval"] ?? module.count_interval;
                module.comm_interval = (int?)item["comm_interval"] ?? module.comm_interval;
                module.connect_hour = (short?)item["connect_hour"] ?? module.connect_hour;
                module.user_id = user.user_id;
                module.userName = user.username;
                module.Updated = DateTime.Now;
                module.PendingUntil = module.Updated.AddSeconds(applySeconds);
            }
            return Reply(result);
        }

        object DevicesListConfig()
        {
            var location = FindLocation(out int error);
            if (location == null)
            {
                return Reply(error);
            }
            var devices = location.module == null ? new object[0] : new[] { Device(location, new object[0]) };
            return Reply(200, new { num_devices = devices.Length, devices });
        }

        static object ModuleInfo(Module module)
        {
            return new
            {
                module.module_id, module.count_interval, module.comm_interval, module.connect_hour, module.user_id, module.userName,
                cr_date = module.Updated.ToString(DateFormat, CultureInfo.InvariantCulture), flags = new { pending = module.PendingUntil > DateTime.Now }
            };
        }

        object Device(Location location, object[] readings)
        {
            var module = location.module;
            var model = state.models.Find(m => m.model_id == module.model_id);
            return new
            {
                update_date = module.Updated.ToString(DateFormat, CultureInfo.InvariantCulture), module_info = ModuleInfo(module), num_sensors = 1,
                sensors = new[] { new { model_description = model?.model, num_readings = readings.Length, readings } }
            };
        }
        #endregion

        #region Readings
        // type 1: every reading in the dates, grouped by hour, newest first; 3: the first since the install; 4: the last one
        object DevicesRead()
        {
            var location = FindLocation(out int error);
            if (location == null)
            {
                return Reply(error);
            }
            int type = int.Parse(Arg(4) ?? "4");
            if (type != 1 && type != 3 && type != 4)
            {
                return Reply(481);
            }
            var module = location.module;
            if (module == null || (Arg(6) ?? "32") != "32")
            {
                return Reply(200, new { num_devices = 0, devices = new object[0] });
            }
            var times = ReadingTimes(module, ArgDate(7) ?? DateTime.MinValue, ArgDate(8) ?? DateTime.MaxValue);
            object[] readings;
            if (type == 1)
            {
                readings = times.Take(5000).GroupBy(t => t.Date.AddHours(t.Hour)).Select(g => (object)new
                {
                    date = g.Key.ToString(DateFormat, CultureInfo.InvariantCulture), local_read = Temperature(module, g.First()),
                    details = g.Select(t => new { date_time = t.ToString(DateFormat, CultureInfo.InvariantCulture), local_read = Temperature(module, t) }).ToArray()
                }).ToArray();
            }
            else
            {
                var time = type == 3 ? times.LastOrDefault() : times.FirstOrDefault();
                readings = time == default ? new object[0] : new object[] { new { date = time.ToString(DateFormat, CultureInfo.InvariantCulture), local_read = Temperature(module, time) } };
            }
            readings = Page(readings, 9, 10).ToArray();
            return Reply(200, new { num_devices = 1, devices = new[] { Device(location, readings) } });
        }

        // the module reads every count_interval seconds from its install until now; newest first
        static IEnumerable<DateTime> ReadingTimes(Module module, DateTime from, DateTime to)
        {
            long step = TimeSpan.FromSeconds(Math.Max(60, module.count_interval)).Ticks;
            long first = Math.Max(from.Ticks, module.Installed.Ticks), last = Math.Min(to.Ticks, DateTime.Now.Ticks);
            for (long tick = last / step * step; tick >= first; tick -= step)
            {
                yield return new DateTime(tick);
            }
        }

        static decimal Temperature(Module module, DateTime time)
        {
            double wave = Math.Sin(time.TimeOfDay.TotalMinutes / 1440 * 2 * Math.PI);
            return Math.Round(module.base_temp + module.amplitude * (decimal)wave + ((time.Ticks / TimeSpan.TicksPerMinute) % 7 - 3) / 20m, 2);
        }
        #endregion

        #region Geocoding
        object AddressByPos()
        {
            decimal lat = decimal.Parse(Arg(0) ?? "0", CultureInfo.InvariantCulture), lng = decimal.Parse(Arg(1) ?? "0", CultureInfo.InvariantCulture);
            var place = Places().OrderBy(p => (p.Latitude - lat) * (p.Latitude - lat) + (p.Longitude - lng) * (p.Longitude - lng)).FirstOrDefault();
            bool near = place != null && Math.Abs(place.Latitude - lat) < 0.01m && Math.Abs(place.Longitude - lng) < 0.01m;
            return Geo(near ? place : null);
        }

        object PosByAddress()
        {
            Func<string, string, bool> same = (arg, value) => arg == null || string.Equals(arg.Trim(), value?.Trim(), StringComparison.OrdinalIgnoreCase);
            var places = Places().Where(p => Arg(0) != null && same(Arg(0), p.StreetName) && same(Arg(2), p.Locality)).ToList();
            return Geo(places.FirstOrDefault(p => same(Arg(1), p.Building) && same(Arg(3), p.ZipCode)) ?? places.FirstOrDefault());
        }

        IEnumerable<Address> Places()
        {
            return state.addresses.Concat(state.locations.Where(l => l.Latitude != 0 || l.Longitude != 0).Select(l => new Address
            {
                StreetName = l.StreetName, Building = l.Building, Locality = l.Locality, ZipCode = l.ZipCode, Country = l.Country, Latitude = l.Latitude, Longitude = l.Longitude
            }));
        }

        // answers in the shape of a Google geocoding result
        static object Geo(Address place)
        {
            if (place == null)
            {
                return Reply(467);
            }
            Func<string, string, object> part = (name, type) => new { long_name = name, types = new[] { type } };
            return Reply(200, new
            {
                results = new[]
                {
                    new
                    {
                        address_components = new[] { part(place.Building, "street_number"), part(place.StreetName, "route"), part(place.Locality, "locality"),
                            part(place.ZipCode, "postal_code"), part(place.Country, "country") },
                        formatted_address = $"{place.StreetName} {place.Building}, {place.ZipCode} {place.Locality}, {place.Country}",
                        geometry = new { location = new { lat = place.Latitude, lng = place.Longitude } }
                    }
                }
            });
        }
        #endregion

        #region Helpers
        static JObject Reply(int result, object data = null)
        {
            var reply = new JObject { ["result"] = result };
            if (data != null)
            {
                reply.Merge(JObject.FromObject(data));
            }
            return reply;
        }

        static JObject Json(byte[] body)
        {
            return JObject.Parse(Encoding.UTF8.GetString(body));
        }

        static int Env(string name, int fallback)
        {
            return int.TryParse(Environment.GetEnvironmentVariable(name), out int value) ? value : fallback;
        }

        static decimal Percent(int part, int total)
        {
            return total == 0 ? 0 : Math.Round(100m * part / total, 2);
        }

        static DateTime? ParseDate(string text)
        {
            return DateTime.TryParseExact(text, argDateFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date) ? date : (DateTime?)null;
        }

        // argument i of the route, null when missing or "-"
        string Arg(int i)
        {
            return i < args.Length && args[i] != "-" && args[i] != "" ? args[i] : null;
        }

        DateTime? ArgDate(int i)
        {
            return Arg(i) == null ? null : ParseDate(Arg(i)) ?? throw new FormatException();
        }

        IEnumerable<T> Page<T>(IEnumerable<T> items, int pageArg, int sizeArg)
        {
            return int.TryParse(Arg(pageArg), out int page) && int.TryParse(Arg(sizeArg), out int size) && page > 0 && size > 0
                ? items.Skip((page - 1) * size).Take(size) : items;
        }

        // a location of the user's entity
        Location Loc(long id)
        {
            return state.locations.Find(l => l.LocationId == Math.Abs(id) && l.entity_id == user.entity_id);
        }

        // the location of the user's entity where the module is installed
        Location LocOfModule(string moduleId)
        {
            return state.locations.Find(l => l.entity_id == user.entity_id && l.module != null && l.module.module_id == moduleId);
        }

        // arguments 0 (location id, "0" when unknown) and 1 (module id) name a location of the user's entity
        Location FindLocation(out int error)
        {
            long.TryParse(Arg(0), out long id);
            string module = Arg(1);
            var location = id != 0 ? Loc(id) : module == null ? null : LocOfModule(module);
            error = location == null ? (id != 0 || module == null ? 467 : 472) : module != null && location.module?.module_id != module ? 472 : 200;
            return error == 200 ? location : null;
        }

        // technicians see their own orders, supervisors every order of their entity
        bool Sees(Order order)
        {
            return Loc(order.LocationId) != null && (user.profile_id <= 2 || order.AssignedTo == user.user_id);
        }
        #endregion
    }
}
