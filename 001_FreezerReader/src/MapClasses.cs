/*
 * Sets up one shared AutoMapper instance that converts between the snake_case records from
 * FreezerReader.DataTypes and the local database table and entity classes, in both directions for
 * most pairs. All maps are registered once in the static constructor, and callers use them through
 * MapClasses.Mapper. Most rules rename fields, and unlisted members fall back to AutoMapper's
 * same-name matching. Three conversions recur: "dd/MM/yyyy HH:mm:ss" date strings are parsed into
 * DateTime and formatted back; a combined connect_hour number is split into hour and minute and
 * rebuilt; and nested module_info or Local objects are flattened into flat local rows.
 */
using AutoMapper;
using static FreezerReader.DataTypes;
using FreezerReader.LocalDb;
using FreezerReader.LocalDb.Tables;
using System;
using System.Globalization;

namespace FreezerReader
{
    /// <summary>
    /// Static holder so every caller shares the same configured mapper instead of rebuilding the
    /// configuration.
    /// </summary>
    public static class MapClasses
    {
        /// <summary>
        /// Assigned only by the static constructor, so it is set before any code can read it and
        /// cannot be replaced from outside.
        /// </summary>
        public static IMapper Mapper { get; private set; }

        /// <summary>
        /// Runs once, before the first access to Mapper; an exception thrown while building the
        /// configuration surfaces as a TypeInitializationException on that access.
        /// </summary>
        static MapClasses()
        {
            // Every CreateMap call inside the lambda goes into one MapperConfiguration, so a pair
            // of types needs a map here before Mapper.Map can convert it.
            Mapper = new Mapper
                    (new MapperConfiguration
                    (
                            cfg =>
                            {
                                // ParseExact with the invariant culture accepts only strings in
                                // exactly "dd/MM/yyyy HH:mm:ss" form, such as "05/03/2024
                                // 14:07:09", and throws otherwise; the rule after ReverseMap
                                // writes the same format back, so a date survives a round trip to
                                // the second. Changed always starts false for rows built from
                                // AlarmsInfo.
                                cfg.CreateMap<AlarmsInfo, AlarmsConfigLocal>()
                                .ForMember(dest => dest.LocationId, act => act.MapFrom(src => src.location_id))
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => src.module_id))
                                .ForMember(dest => dest.Type, act => act.MapFrom(src => src.type_id))
                                .ForMember(dest => dest.Description, act => act.MapFrom(src => src.type))
                                .ForMember(dest => dest.Period, act => act.MapFrom(src => src.period))
                                .ForMember(dest => dest.Counter, act => act.MapFrom(src => src.counter))
                                .ForMember(dest => dest.Threshold, act => act.MapFrom(src => src.threshold))
                                .ForMember(dest => dest.Active, act => act.MapFrom(src => src.active))
                                .ForMember(dest => dest.Repeated, act => act.MapFrom(src => src.repeat))
                                .ForMember(dest => dest.Report, act => act.MapFrom(src => src.report))
                                .ForMember(dest => dest.Live, act => act.MapFrom(src => src.live))
                                .ForMember(dest => dest.Processed, act => act.MapFrom(src => src.processed))
                                .ForMember(dest => dest.LastChangedDate, act => act.MapFrom(src => DateTime.ParseExact(src.config_date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.UserIdChanged, act => act.MapFrom(src => src.user_id))
                                .ForMember(dest => dest.UserNameChanged, act => act.MapFrom(src => src.user_name))
                                .ForMember(dest => dest.Changed, act => act.MapFrom(src => false))
                                .ReverseMap()
                                .ForMember(dest => dest.config_date, act => act.MapFrom(src => src.LastChangedDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                ;

                                // Only identifiers, type and notes are renamed here; any other
                                // AlarmsLocal members are filled by same-name matching, and
                                // ReverseMap gives the AlarmsLocal to AlarmsInfo direction as
                                // well.
                                cfg.CreateMap<AlarmsInfo, AlarmsLocal>()
                                .ForMember(dest => dest.LocationId, act => act.MapFrom(src => src.location_id))
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => src.module_id))
                                .ForMember(dest => dest.Type, act => act.MapFrom(src => src.type_id))
                                .ForMember(dest => dest.Description, act => act.MapFrom(src => src.type))
                                .ForMember(dest => dest.Notes, act => act.MapFrom(src => src.notes))
                                .ReverseMap();

                                // Only type_id needs an explicit rule; every other
                                // AlarmsConfigEntity member relies on matching names, and no
                                // reverse map is registered for this pair.
                                cfg.CreateMap<AlarmsInfo, AlarmsConfigEntity>()
                                .ForMember(dest => dest.Type, act => act.MapFrom(src => src.type_id))
                                ;

                                // connect_hour packs hour and minute as hour*100+minute: 1430
                                // gives ConnectHour 14 and ConnectMin 30, and -1 gives 0 and 0.
                                // The reverse rule rebuilds 14*100+30 = 1430, so a source value of
                                // -1 comes back as 0. Pending is read from the nested flags
                                // object, so flags must be non-null in the source.
                                cfg.CreateMap<ModulesInfo, DevicesConfigLocal>()
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => src.module_id))
                                .ForMember(dest => dest.ReadingInterval, act => act.MapFrom(src => src.count_interval))
                                .ForMember(dest => dest.ConnectInterval, act => act.MapFrom(src => src.comm_interval))
                                .ForMember(dest => dest.ConnectHour, act => act.MapFrom(src => (byte)(src.connect_hour == -1 ? 0 : src.connect_hour / 100)))
                                .ForMember(dest => dest.ConnectMin, act => act.MapFrom(src => (byte)(src.connect_hour == -1 ? 0 : src.connect_hour % 100)))
                                .ForMember(dest => dest.LastChangedDate, act => act.MapFrom(src => DateTime.ParseExact(src.cr_date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.UserIdChanged, act => act.MapFrom(src => src.user_id))
                                .ForMember(dest => dest.UserNameChanged, act => act.MapFrom(src => src.userName))
                                .ForMember(dest => dest.Pending, act => act.MapFrom(src => src.flags.pending))
                                .ForMember(dest => dest.Changed, act => act.MapFrom(src => false))
                                .ReverseMap()
                                .ForMember(dest => dest.cr_date, act => act.MapFrom(src => src.LastChangedDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.connect_hour, act => act.MapFrom(src => (src.ConnectHour * 100) + src.ConnectMin))
                                ;

                                // Same conversion as the ModulesInfo map, but every module field
                                // is read through module_info and the date comes from update_date.
                                // In reverse, module_info is replaced by a new ModulesInfo built
                                // from the flat fields. The packed hour is cast to short, so
                                // ConnectHour 23 and ConnectMin 59 become 2359, and a new
                                // ModulesFlags carries Pending back.
                                cfg.CreateMap<DevicesData, DevicesConfigLocal>()
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => src.module_info.module_id))
                                .ForMember(dest => dest.ReadingInterval, act => act.MapFrom(src => src.module_info.count_interval))
                                .ForMember(dest => dest.ConnectInterval, act => act.MapFrom(src => src.module_info.comm_interval))
                                .ForMember(dest => dest.ConnectHour, act => act.MapFrom(src => (byte)(src.module_info.connect_hour == -1 ? 0 : src.module_info.connect_hour / 100)))
                                .ForMember(dest => dest.ConnectMin, act => act.MapFrom(src => (byte)(src.module_info.connect_hour == -1 ? 0 : src.module_info.connect_hour % 100)))
                                .ForMember(dest => dest.LastChangedDate, act => act.MapFrom(src => DateTime.ParseExact(src.update_date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.UserIdChanged, act => act.MapFrom(src => src.module_info.user_id))
                                .ForMember(dest => dest.UserNameChanged, act => act.MapFrom(src => src.module_info.userName))
                                .ForMember(dest => dest.Pending, act => act.MapFrom(src => src.module_info.flags.pending))
                                .ForMember(dest => dest.Changed, act => act.MapFrom(src => false))
                                .ReverseMap()
                                .ForMember(dest => dest.update_date, act => act.MapFrom(src => src.LastChangedDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.module_info, act => act.MapFrom(src => new ModulesInfo
                                {
                                    module_id = src.ModuleId,
                                    count_interval = src.ReadingInterval,
                                    comm_interval = src.ConnectInterval,
                                    connect_hour = (short)((src.ConnectHour * 100) + src.ConnectMin),
                                    user_id = src.UserIdChanged,
                                    userName = src.UserNameChanged,
                                    flags = new ModulesFlags { pending = src.Pending }
                                }))
                                ;

                                // Matches the DevicesData map and also copies model. In reverse it
                                // builds module_info and its flags from the flat row the same way,
                                // with the hour and minute packed as hour*100+minute.
                                cfg.CreateMap<DevicesInfo, DevicesConfigLocal>()
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => src.module_info.module_id))
                                .ForMember(dest => dest.Model, act => act.MapFrom(src => src.model))
                                .ForMember(dest => dest.ReadingInterval, act => act.MapFrom(src => src.module_info.count_interval))
                                .ForMember(dest => dest.ConnectInterval, act => act.MapFrom(src => src.module_info.comm_interval))
                                .ForMember(dest => dest.ConnectHour, act => act.MapFrom(src => src.module_info.connect_hour == -1 ? 0 : src.module_info.connect_hour / 100))
                                .ForMember(dest => dest.ConnectMin, act => act.MapFrom(src => src.module_info.connect_hour == -1 ? 0 : src.module_info.connect_hour % 100))
                                .ForMember(dest => dest.LastChangedDate, act => act.MapFrom(src => DateTime.ParseExact(src.update_date, "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.UserIdChanged, act => act.MapFrom(src => src.module_info.user_id))
                                .ForMember(dest => dest.UserNameChanged, act => act.MapFrom(src => src.module_info.userName))
                                .ForMember(dest => dest.Pending, act => act.MapFrom(src => src.module_info.flags.pending))
                                .ForMember(dest => dest.Changed, act => act.MapFrom(src => false))
                                .ReverseMap()
                                .ForMember(dest => dest.update_date, act => act.MapFrom(src => src.LastChangedDate.ToString("dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture)))
                                .ForMember(dest => dest.module_info, act => act.MapFrom(src => new ModulesInfo
                                {
                                    module_id = src.ModuleId,
                                    count_interval = src.ReadingInterval,
                                    comm_interval = src.ConnectInterval,
                                    connect_hour = (short)((src.ConnectHour * 100) + src.ConnectMin),
                                    user_id = src.UserIdChanged,
                                    userName = src.UserNameChanged,
                                    flags = new ModulesFlags { pending = src.Pending }
                                }))
                                ;

                                // A row made from a DevicesConfigEntity starts marked Changed and
                                // Pending, inactive, with LocationId 0 and an empty ModuleId.
                                // DateTime.UtcNow is read at mapping time, so each call stamps the
                                // current UTC time. The caller has to set location and module
                                // afterwards; the reverse direction uses plain name matching.
                                cfg.CreateMap<DevicesConfigEntity, DevicesConfigLocal>()
                                .ForMember(dest => dest.Changed, act => act.MapFrom(src => true))
                                .ForMember(dest => dest.Pending, act => act.MapFrom(src => true))
                                .ForMember(dest => dest.Active, act => act.MapFrom(src => false))
                                .ForMember(dest => dest.LocationId, act => act.MapFrom(src => 0))
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => string.Empty))
                                .ForMember(dest => dest.LastChangedDate, act => act.MapFrom(src => DateTime.UtcNow))
                                .ForMember(dest => dest.ConnectHour, act => act.MapFrom(src => src.ConnectHour))
                                .ForMember(dest => dest.ConnectMin, act => act.MapFrom(src => src.ConnectMin))
                                .ReverseMap();

                                // Straight renames from the snake_case model record to the local
                                // model table; ReverseMap makes the same pairing in the other
                                // direction.
                                cfg.CreateMap<ModelsInfo, DevicesModelsLocal>()
                                .ForMember(dest => dest.ModelId, act => act.MapFrom(src => src.model_id))
                                .ForMember(dest => dest.Model, act => act.MapFrom(src => src.model))
                                .ForMember(dest => dest.BrandId, act => act.MapFrom(src => src.brand_id))
                                .ForMember(dest => dest.Brand, act => act.MapFrom(src => src.brand))
                                .ForMember(dest => dest.ConstConv, act => act.MapFrom(src => src.const_conv))
                                .ForMember(dest => dest.DecimalPlaces, act => act.MapFrom(src => src.decimal_places))
                                .ReverseMap();
                                
                                // Rows built from an AlarmsConfigEntity start active and
                                // unchanged, with LocationId 0 and an empty ModuleId. The entity's
                                // Repeat feeds Repeated, which differs in name and so needs its
                                // own rule.
                                cfg.CreateMap<AlarmsConfigEntity, AlarmsConfigLocal>()
                                .ForMember(dest => dest.LocationId, act => act.MapFrom(src => 0))
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => string.Empty))
                                .ForMember(dest => dest.Active, act => act.MapFrom(src => true))
                                .ForMember(dest => dest.Repeated, act => act.MapFrom(src => src.Repeat))
                                .ForMember(dest => dest.Changed, act => act.MapFrom(src => false))
                                .ReverseMap();

                                // Location fields are flattened out of the nested Local object.
                                // SensorId and Reading come only from the first element of
                                // Local.Config.sensors; the null-conditional chain yields null for
                                // both when Local, Config or sensors is null.
                                cfg.CreateMap<OrdersInfo, OrdersConfigLocal>()
                                .ForMember(dest => dest.LocationId, act => act.MapFrom(src => src.Local.LocationId))
                                .ForMember(dest => dest.ZoneId, act => act.MapFrom(src => src.Local.ZoneId))
                                .ForMember(dest => dest.ModuleId, act => act.MapFrom(src => src.Local.ModuleId))
                                .ForMember(dest => dest.StreetName, act => act.MapFrom(src => src.Local.StreetName))
                                .ForMember(dest => dest.Building, act => act.MapFrom(src => src.Local.Building))
                                .ForMember(dest => dest.Floor, act => act.MapFrom(src => src.Local.Floor))
                                .ForMember(dest => dest.Locality, act => act.MapFrom(src => src.Local.Locality))
                                .ForMember(dest => dest.ZipCode, act => act.MapFrom(src => src.Local.ZipCode))
                                .ForMember(dest => dest.Country, act => act.MapFrom(src => src.Local.Country))
                                .ForMember(dest => dest.Longitude, act => act.MapFrom(src => src.Local.Longitude))
                                .ForMember(dest => dest.Latitude, act => act.MapFrom(src => src.Local.Latitude))
                                .ForMember(dest => dest.SensorId, act => act.MapFrom((src, dest) => src.Local?.Config?.sensors?[0].sensor_id))
                                .ForMember(dest => dest.Reading, act => act.MapFrom((src, dest) => src.Local?.Config?.sensors?[0].local_read))
                                .ReverseMap();                                

                                // No explicit rules: the two types map purely by matching member
                                // names, both ways.
                                cfg.CreateMap<LocationsConfigLocal, LocationsDevice>()
                                .ReverseMap();

                                // Builds Config from the flat order row as a one-sensor set:
                                // num_sensors is 1 and the single SensorsInfo takes sensor id,
                                // module, model and reading from the row. This is the opposite of
                                // the first-sensor read in the OrdersInfo map. No reverse map is
                                // registered for this pair.
                                cfg.CreateMap<OrdersConfigLocal, LocationsDevice>()
                                .ForMember(dest => dest.Config, act => act.MapFrom(src => new SensorsConfig { num_sensors = 1, sensors = new[] { new SensorsInfo { sensor_id = src.SensorId, module_id = src.ModuleId, model_id = src.ModelId, model = src.Model, local_read = src.Reading } } }));

                                // The whole OrdersConfigLocal is passed into Local, so AutoMapper
                                // converts it with whatever map is registered from
                                // OrdersConfigLocal to Local's type. That map has to exist in this
                                // configuration or the conversion fails.
                                cfg.CreateMap<OrdersConfigLocal, LocationsInfoResponse>()
                                .ForMember(dest => dest.Local, act => act.MapFrom(src => src));
                                
                                // Relies only on same-name matching between the flat order row and
                                // the sensor configuration, in both directions.
                                cfg.CreateMap<OrdersConfigLocal, SensorsConfig>()                                
                                .ReverseMap();

                                // Same-name matching only; this pairs the order row directly with
                                // a single sensor record, in both directions.
                                cfg.CreateMap<OrdersConfigLocal, SensorsInfo>()
                                .ReverseMap();

                                // Same-name matching between order state and the local order row,
                                // both ways; members without a matching name on the other side are
                                // not filled.
                                cfg.CreateMap<OrdersState, OrdersConfigLocal>()
                                .ReverseMap();
                            }
                    ));
        }
    }
}
