/*
 * Defines the data shapes the app works with: a few in-memory state and display classes for
 * orders, photos and alarms; data-contract classes for a remote service (whose commands are named
 * in RestCommands) and for geocoding replies; and enums for error codes, order kinds, alarm kinds
 * and sensor kinds. Most reply classes derive from DefaultResponse, so each one carries a result
 * code plus a status text computed from it. Many payloads are built by inheritance chains such as
 * AlarmsList → AlarmsZone → AlarmsModule → AlarmsDetails, so a field added to a base type appears
 * in every derived payload. A DataMember with no Name is serialized under the member name, so
 * member names here are wire names and renaming one changes the contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microcharts;

namespace FreezerReader
{
    /// <summary>
    /// Serves only as a container: every type is nested, so callers write DataTypes.X, and the
    /// class has no members of its own.
    /// </summary>
    public class DataTypes
    {
       
        /// <summary>
        /// Holds the working state for one order on screen: its row type from the local database
        /// layer, its photos, a notes string, change and suspend flags, and an optional radial
        /// chart. It has no DataContract attribute and holds UI objects such as a Chart, so it is
        /// plain in-memory state.
        /// </summary>
        public class CurrentState
        {
            public FreezerReader.LocalDb.Tables.OrdersConfigLocal OrderDetails;
            public List<TapImage> Photos;
            public string OriginalNotes;
            public bool WasChanged;
            public bool IsSuspended;
            /// <summary>
            /// Starts as null until a chart is assigned, so code that draws it has to handle the
            /// null case.
            /// </summary>
            public Chart ChartRadial = null;
        }

        /// <summary>
        /// Tracks a photo file path for an order. LocationId is nullable, so a photo can be
        /// recorded before any location is known.
        /// </summary>
        public class UnsavedPhoto
        {
            public int OrderId;
            public long? LocationId;
            public string Path;
            /// <summary>
            /// Starts false (the bool default), so a new instance counts as not saved until a
            /// caller sets it.
            /// </summary>
            public bool Saved;
        }

        /// <summary>
        /// Flattened row for showing one work order. Numeric ids like those in OrdersInfo sit
        /// beside preformatted strings (Date, Signal, Address) and a Chart for the row image. It
        /// uses auto-properties, unlike the field-based wire contracts below.
        /// </summary>
        public class DisplayWorkOrder
        {
            public int OrderId { get; set; }
            public short TypeId { get; set; }
            public short StatusId { get; set; }
            public short Priority { get; set; }
            /// <summary>
            /// LocationId is text here, while the contracts carry location ids as long, so a value
            /// has to be turned into text when it is copied from a contract.
            /// </summary>
            public string LocationId { get; set; }
            public int Temperature { get; set; }
            public int DotDecimal { get; set; }
            public string Signal { get; set; }
            public string Address { get; set; }
            public string ModuleId { get; set; }
            public int ModelId { get; set; }
            /// <summary>
            /// Date is a string, so formatting happens before assignment, and ordering by this
            /// member compares text, not time.
            /// </summary>
            public string Date { get; set; }
            public string Model { get; set; }
            public string AssignedName { get; set; }
            public string ImageStatus { get; set; }
            public string ImageType { get; set; }
            public Chart ImageChart { get; set; }
        }

        /// <summary>
        /// Display row for one alarm. Date is a DateTime here, while AlarmsInfo carries date_time
        /// as a string, so filling this row from a contract requires a parse.
        /// </summary>
        public class DisplayAlarms
        {
           public int AlarmType   { get; set; }
            public string AlarmName   { get; set; }
            public long LocationId    { get; set; }
            public string ModuleId    { get; set; }
            public DateTime Date   { get; set; }
            public string AlarmImage   { get; set; }
            public string AlarmStatus   { get; set; }
            public string AlarmColor   { get; set; }
            public string Manager { get; set; }
            public string BatteryLevel { get; set; }
            /// <summary>
            /// Processed, Live and Changed are non-nullable bools, unlike the bool? flags in
            /// AlarmsFlags, so a missing value shows here as false.
            /// </summary>
            public Boolean Processed { get; set; }
            public Boolean Live { get; set; }
            public Boolean Changed { get; set; } 
            public string Notes { get; set; }
        }

      
        #region GOOGLE

        /// <summary>
        /// Event data for one map point with a label and info text. It derives from EventArgs so it
        /// can be raised with an event. Coordinates are decimal, which keeps the exact digits
        /// received instead of binary floating-point approximations.
        /// </summary>
        [DataContract]
        internal class MapEventArgs : EventArgs
        {
            [DataMember] internal decimal Latitude { get; set; }
            [DataMember] internal decimal Longitude { get; set; }
            [DataMember] internal string Label { get; set; }
            [DataMember] internal string Info { get; set; }
        }


        /// <summary>
        /// The types from Address to GeoServiceResult mirror a geocoding reply. GeoServiceResult
        /// holds status and results, and each GeoService has address parts, a formatted address,
        /// geometry and a plus code. The snake_case member names are the JSON keys themselves, so a
        /// field renamed without DataMember(Name=...) would no longer be filled.
        /// </summary>
        [DataContract]
        internal class Address
        {
            [DataMember] internal string long_name;
            [DataMember] internal string short_name;
            /// <summary>
            /// A single address part can carry several type strings, hence an array.
            /// </summary>
            [DataMember] internal string[] types;
        }

        [DataContract]
        internal class Location
        {
            [DataMember] internal decimal lat;
            [DataMember] internal decimal lng;
        }

        /// <summary>
        /// Describes an area by two corner points, northeast and southwest.
        /// </summary>
        [DataContract]
        internal class Viewport
        {
            [DataMember] internal Location northeast;
            [DataMember] internal Location southwest;
        }

        [DataContract]
        internal class Geometry
        {
            [DataMember] internal Location location;
            /// <summary>
            /// location_type stays a string rather than an enum, so an unexpected value is still
            /// read in as plain text.
            /// </summary>
            [DataMember] internal string location_type;
            [DataMember] internal Viewport viewport;
        }

        [DataContract]
        internal class PlusCode
        {
            [DataMember] internal string compound_code;
            [DataMember] internal string global_code;
        }

        [DataContract]
        internal class GeoService
        {
            [DataMember] internal Address[] address_components;
            [DataMember] internal string formatted_address;
            [DataMember] internal Geometry geometry;
            [DataMember] internal string place_id;
            [DataMember] internal PlusCode plus_code;
            [DataMember] internal string[] types;
        }

        [DataContract]
        internal class GeoServiceResult
        {
            /// <summary>
            /// status is raw text and is not mapped onto ErrorCode. results can hold zero or many
            /// GeoService entries.
            /// </summary>
            [DataMember] internal string status;
            [DataMember] internal GeoService[] results;

        }
        /// <summary>
        /// Reduced outcome of an address/position conversion: one ErrorCode, one formatted address
        /// and one coordinate pair. result has no initializer, so a new instance starts at
        /// E_UNKNOWN (0), not at E_OK as DefaultResponse does. The serialized name is
        /// formatedAddress, exactly as the member is written.
        /// </summary>
        [DataContract]
        internal class GeoConvResult
        {
            [DataMember] internal ErrorCode result;
            [DataMember] internal string formatedAddress;
            [DataMember] internal decimal latitude;
            [DataMember] internal decimal longitude;
        }
        #endregion
        #region RESPONSE_CLASSES
        //GENERIC DATA TYPES
        [DataContract]
        public class UsersTokens
        {
            /// <summary>
            /// access is always written. refresh has EmitDefaultValue=false, so a null refresh
            /// token is left out of the output instead of being sent as null.
            /// </summary>
            [DataMember] public string access;
            [DataMember(EmitDefaultValue = false)] public string refresh;
        }

        [DataContract]
        public class UsersInfo
        {
            /// <summary>
            /// language and entity_id say IsRequired=false, which is already the DataMember
            /// default. username and password behave the same way, so any of the four may be
            /// missing from incoming data without an error.
            /// </summary>
            [DataMember] public string username;
            [DataMember] public string password;
            [DataMember(IsRequired = false)] public string language;
            [DataMember(IsRequired = false)] public string entity_id;
        }
        [DataContract]
        public class UsersLoginResponse : DefaultResponse
        {
            /// <summary>
            /// Every payload member uses EmitDefaultValue=false, so on output nulls and zero ints
            /// are dropped; for example, a user_id or profile_id of 0 does not appear at all. On
            /// input, a missing key leaves 0 or null. The inherited result and status are always
            /// emitted.
            /// </summary>
            [DataMember(EmitDefaultValue = false)] public string token;
            [DataMember(EmitDefaultValue = false)] public string entity_id;
            [DataMember(EmitDefaultValue = false)] public string language;
            [DataMember(EmitDefaultValue = false)] public int user_id;
            [DataMember(EmitDefaultValue = false)] public string name;
            [DataMember(EmitDefaultValue = false)] public int profile_id;
            [DataMember(EmitDefaultValue = false)] public string profile;
            [DataMember(EmitDefaultValue = false)] public int alarms_mask;
            [DataMember(EmitDefaultValue = false)] public int reports_mask;
            [DataMember(EmitDefaultValue = false)] public int middleware_version;
            /// <summary>
            /// Nested UsersTokens pair, omitted entirely when null.
            /// </summary>
            [DataMember(EmitDefaultValue = false)] public UsersTokens tokens;
        }
        [DataContract]
        public class UsersInfoResponse : DefaultResponse
        {
            /// <summary>
            /// The first six members are always emitted. entity_id, location_id and zone_id are
            /// dropped when 0, and phone, email and notes are dropped when null. cr_date stays a
            /// string rather than a DateTime.
            /// </summary>
            [DataMember] public int user_id;
            [DataMember] public string user_name;
            [DataMember] public string language;
            [DataMember] public string cr_date;
            [DataMember] public int profile_id;
            [DataMember] public string profile;
            [DataMember(EmitDefaultValue = false)] public int entity_id;
            [DataMember(EmitDefaultValue = false)] public long location_id;
            [DataMember(EmitDefaultValue = false)] public int zone_id;
            [DataMember(EmitDefaultValue = false)] public string phone;
            [DataMember(EmitDefaultValue = false)] public string email;
            [DataMember(EmitDefaultValue = false)] public string notes;
        }

        [DataContract]
        public class AlarmsFlags
        {
            /// <summary>
            /// Each flag is bool?, giving three states: true, false and null for "not given".
            /// Unlike the EmitDefaultValue=false members elsewhere, a null here is still written
            /// out. AlarmsInfo derives from this class, so every alarm record carries all eight
            /// flags.
            /// </summary>
            [DataMember] public bool? active;
            [DataMember] public bool? report;
            [DataMember] public bool? pending;
            [DataMember] public bool? repeat;
            [DataMember] public bool? live;
            [DataMember] public bool? email;
            [DataMember] public bool? sms;
            [DataMember] public bool? processed;
        }

        /// <summary>
        /// Alarm kind codes with explicit, non-contiguous values: 0x15, 0x1a and 0x1b have no name.
        /// Casting any other byte, such as an AlarmsInfo.type_id, still compiles and runs but
        /// matches no member, and ToString then returns the number.
        /// </summary>
        public enum AlarmsType
        {
            MOTION_DETECTED = 0x10,
            MAGNET_DETECTED = 0x11,
            REVERSE_FLOW_DETECTED = 0x12,
            OVERFLOW_DETECTED = 0x13,
            UNDERFLOW_DETECTED = 0x14,
            CONTINUOUS_FLOW_DETECTED = 0x16,
            CONSTANT_FLOW_DETECTED = 0x17,
            THRESHOLD_LIMIT_DETECTED = 0x18,
            POWER_FAIL_DETECTED = 0x19,
            NO_FLOW_DETECTED = 0x1c,

            /// <summary>
            /// POWER_FAIL_CLEARED is 0x49 (73), far from the 0x10 to 0x1c (16 to 28) block, so a
            /// range test over that block would exclude it.
            /// </summary>
            POWER_FAIL_CLEARED = 0x49
        }

        [DataContract]
        public class AlarmsInfo : AlarmsFlags
        {
            /// <summary>
            /// One alarm occurrence: module and location ids, a numeric type_id with its text name,
            /// the time as a string, counters, threshold and the handling user. type_id is a byte,
            /// which fits every AlarmsType value because the largest is 0x49.
            /// </summary>
            [DataMember] public string module_id;
            [DataMember] public long location_id;
            [DataMember] public byte type_id;
            [DataMember] public string type;
            [DataMember] public string date_time;
            /// <summary>
            /// period and counter are unsigned, so incoming data cannot put a negative value into
            /// them.
            /// </summary>
            [DataMember] public ulong period;
            [DataMember] public uint counter;
            [DataMember] public int threshold;
            [DataMember] public int user_id;
            [DataMember] public string notes;
            [DataMember] public string config_date;
            [DataMember] public string user_name;
        }

        [DataContract]
        public class AlarmsConfig
        {
            /// <summary>
            /// num_alarms is a separate member from alarms.Length, and nothing in these types keeps
            /// the two equal. The same holds for every count/array pair below, such as num_types,
            /// num_devices and num_sensors.
            /// </summary>
            [DataMember] public int num_alarms;
            [DataMember] public AlarmsInfo[] alarms;
        }

        [DataContract]
        public class AlarmsInfoResponse : DefaultResponse
        {
            [DataMember] public int num_alarms;
            [DataMember] public AlarmsInfo[] alarms;
        }

        /// <summary>
        /// Named alarm type record (id, text, value), as opposed to the bare AlarmsType enum. value
        /// is dropped from output when it is 0.
        /// </summary>
        [DataContract]
        public class AlarmsTypes
        {
            [DataMember] public byte type_id;
            [DataMember] public string type;
            [DataMember(EmitDefaultValue = false)] public int value;
        }

        [DataContract]
        public class AlarmsTypeResponse : DefaultResponse
        {
            [DataMember] public int num_types;
            /// <summary>
            /// This alarms array holds AlarmsType enum values, not AlarmsTypes records, so each
            /// entry is only a code. AlarmsListTypeResponse uses the same element type under
            /// num_alarms.
            /// </summary>
            [DataMember] public AlarmsType[] alarms;
        }

        [DataContract]
        public class AlarmsListTypeResponse : DefaultResponse
        {
            [DataMember] public int num_alarms;
            [DataMember] public AlarmsType[] alarms;
        }

        [DataContract]
        public class AlarmsList
        {
            /// <summary>
            /// Base for the grouped alarm summaries (zone, model, week). Each summary carries a
            /// per-type breakdown as AlarmsTypes records, with num_types as its count.
            /// </summary>
            [DataMember] public int num_types;
            [DataMember] public AlarmsTypes[] alarms;
        }
        [DataContract]
        public class AlarmsZone : AlarmsList
        {
            /// <summary>
            /// Adds zone and subzone ids and names, plus alarm and module counts. manager and
            /// sub_manager are left out when null. AlarmsModule extends this class, so module
            /// records also carry these zone members and the per-type list.
            /// </summary>
            [DataMember] public int num_alarms;
            [DataMember] public int num_modules;
            [DataMember] public int zone_id;
            [DataMember] public string zone;
            [DataMember] public int subzone_id;
            [DataMember] public string subzone;
            [DataMember(EmitDefaultValue = false)] public string manager;
            [DataMember(EmitDefaultValue = false)] public string sub_manager;
        }
        [DataContract]
        public class AlarmsListZoneResponse : DefaultResponse
        {
            /// <summary>
            /// num_zones is the count reported alongside the AlarmsZone entries in alarms.
            /// </summary>
            [DataMember] public int num_zones;
            [DataMember] public AlarmsZone[] alarms;
        }

        [DataContract]
        public class AlarmsModule : AlarmsZone
        {
            /// <summary>
            /// live and processed here are bool? members of this class. This chain does not derive
            /// from AlarmsFlags, so these are the only flag members a module record has.
            /// </summary>
            [DataMember] public string date_time;
            [DataMember] public string module_id;
            [DataMember] public string notes;
            [DataMember] public int? model_id;
            [DataMember] public string model;
            /// <summary>
            /// Nullable, so a missing battery or signal value stays null instead of reading as 0.
            /// signal_level is a byte, limited to 0 to 255.
            /// </summary>
            [DataMember] public decimal? battery_level;
            [DataMember] public byte? signal_level;
            [DataMember] public bool? live;
            [DataMember] public bool? processed;
        }

        [DataContract]
        public class AlarmsModels : AlarmsList
        {
            /// <summary>
            /// Per-model summary: a model id with alarm, module and online counts, plus the
            /// inherited per-type list.
            /// </summary>
            [DataMember] public int model_id;
            [DataMember] public int num_alarms;
            [DataMember] public int num_modules;
            [DataMember] public int num_online;
        }

        [DataContract]
        public class AlarmsListModuleResponse : DefaultResponse
        {
            [DataMember] public int num_alarms;
            [DataMember] public AlarmsModule[] alarms;
        }

        [DataContract]
        public class AlarmsConfigRequest
        {
            /// <summary>
            /// Request body carrying only the alarms array, with no count and no result code,
            /// unlike AlarmsConfig and AlarmsInfoResponse.
            /// </summary>
            [DataMember] public AlarmsInfo[] alarms;

        }

        [DataContract]
        public class AlarmsListModelResponse : DefaultResponse
        {
            [DataMember] public int num_models;
            [DataMember] public AlarmsModels[] alarms;
        }
        [DataContract]
        public class AlarmsWeek : AlarmsList
        {
            /// <summary>
            /// One day of a weekly summary. AlarmsListWeekResponse counts these entries in
            /// num_days.
            /// </summary>
            [DataMember] public int num_alarms;
            [DataMember] public string date_time;
        }

        [DataContract]
        public class AlarmsListWeekResponse : DefaultResponse
        {
            [DataMember] public int num_days;
            [DataMember] public AlarmsWeek[] alarms;
        }

        [DataContract]
        public class AlarmsDetails : AlarmsModule
        {
            /// <summary>
            /// Adds location_id to the full AlarmsModule chain. This is the deepest alarm record
            /// and the element type of the paged AlarmsListResponse.
            /// </summary>
            [DataMember] public long location_id;
        }

        [DataContract]
        public class AlarmsListResponse : DefaultResponse
        {
            /// <summary>
            /// Paged reply: page_number and page_size describe the page, and num_alarms is reported
            /// separately from the length of the array.
            /// </summary>
            [DataMember] public int page_number;
            [DataMember] public int page_size;
            [DataMember] public int num_alarms;
            [DataMember] public AlarmsDetails[] alarms;
        }
        [DataContract]
        public class DataRawResp : DefaultResponse
        {
            /// <summary>
            /// Raw data rows for one module: num_rows is the stated count of the DataRaw entries in
            /// data_array.
            /// </summary>
            [DataMember] public string module_id;
            [DataMember] public int num_rows;
            [DataMember] public DataRaw[] data_array;
        }
        [DataContract]
        public class DataRaw
        {
            /// <summary>
            /// date is a DateTime here, unlike the string dates used in most other types. n_bytes
            /// is stored separately from data.Length, and direction being a bool allows only two
            /// directions.
            /// </summary>
            [DataMember] public DateTime date;
            [DataMember] public int n_bytes;
            [DataMember] public bool direction;
            [DataMember] public byte[] data;
        }

        //LOCATIONS

        [DataContract]
        public class LocationsCreateResponse : DefaultResponse
        {
            /// <summary>
            /// Id of the newly created location, a long like the location ids elsewhere.
            /// </summary>
            [DataMember] public long locationId;
        }

        [DataContract]
        public class LocationsAddress
        {
            /// <summary>
            /// Address parts in PascalCase, like the order types, unlike the snake_case names used
            /// by most other types. The wire names follow this spelling.
            /// </summary>
            [DataMember] public string StreetName;
            [DataMember] public string Building;
            [DataMember] public string Floor;
            [DataMember] public string Locality;
            [DataMember] public string ZipCode;
            [DataMember] public string Country;
        }

        [DataContract]
        public class LocationsInfo : LocationsAddress
        {
            /// <summary>
            /// Extends the address with a nullable id and coordinates, where null means "not set".
            /// ZoneId is a plain int, so it reads 0 when absent.
            /// </summary>
            [DataMember] public long? LocationId;
            [DataMember] public int ZoneId;
            [DataMember] public decimal? Latitude;
            [DataMember] public decimal? Longitude;
        }

        [DataContract]
        public class LocationsDevice : LocationsInfo
        {
            /// <summary>
            /// Adds the module id and an optional sensor configuration that is left out when null.
            /// This is the shape used for OrdersInfo.Local and LocationsInfoResponse.Local.
            /// </summary>
            [DataMember] public string ModuleId;
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public SensorsConfig Config;
        }

        [DataContract]
        public class LocationsInfoResponse : DefaultResponse
        {
            /// <summary>
            /// The field initializer gives a response constructed in code a non-null Local to fill.
            /// </summary>
            [DataMember] public LocationsDevice Local = new LocationsDevice();
        }

        [DataContract]
        public class LocationsList
        {
            /// <summary>
            /// One location row: its id, module id, installed flag and creation date as a string.
            /// </summary>
            [DataMember] public long location_id;
            [DataMember] public string module_id;
            [DataMember] public bool installed;
            [DataMember] public string cr_date;
        }

        [DataContract]
        public class LocationsListResponse : DefaultResponse
        {
            [DataMember] public int num_locations;
            [DataMember] public LocationsList[] locations;
        }
        //HISTORY
        [DataContract]
        public class HistoryList : ModulesInfo
        {
            /// <summary>
            /// HistoryList derives from ModulesInfo, so each history event repeats the full module
            /// record (ids, intervals, optional flags and internals) and adds the event id, event
            /// type, zone and text.
            /// </summary>
            [DataMember] public int event_id;
            [DataMember] public string event_type;
            [DataMember] public int zone_id;
            [DataMember] public string text;
        }

        [DataContract]
        public class HistoryListResponse : DefaultResponse
        {
            [DataMember] public int total_rows;
            [DataMember] public HistoryList[] history;
        }
        //ENTITIES
        [DataContract]
        public class EntitiesInfoRequest
        {
            /// <summary>
            /// info is an EntitiesInfo, which itself derives from this request type, so one entity
            /// record can nest another full entity record.
            /// </summary>
            [DataMember] public string entity;
            [DataMember] public string manager;
            [DataMember] public string submanager;
            [DataMember(IsRequired = false)] public EntitiesInfo info;
        }

        [DataContract]
        public class EntitiesInfo : EntitiesInfoRequest
        {
            /// <summary>
            /// Full entity record. The optional members are marked IsRequired=false, which is the
            /// DataMember default, so they may be absent when read. models lists model ids as ints.
            /// </summary>
            [DataMember] public int entity_id;
            [DataMember(IsRequired = false)] public string language;
            [DataMember(IsRequired = false)] public string address;
            [DataMember(IsRequired = false)] public string username;
            [DataMember(IsRequired = false)] public string password;
            [DataMember(IsRequired = false)] public string local_path;
            [DataMember(IsRequired = false)] public string data_folder;
            [DataMember(IsRequired = false)] public string alarms_folder;
            [DataMember(IsRequired = false)] public int alarms_mask;
            [DataMember(IsRequired = false)] public int zone_id;
            [DataMember(IsRequired = false)] public string notes;

            [DataMember(IsRequired = false)] public int[] models;
        }

        [DataContract]
        public class EntitiesInfoResponse : DefaultResponse
        {
            /// <summary>
            /// num_entities is the stated count of the entries in entities, alongside the inherited
            /// result.
            /// </summary>
            [DataMember] public int num_entities;
            [DataMember] public EntitiesInfo[] entities;
        }

        [DataContract]
        public class EntitiesList
        {
            [DataMember] public int entity_id;
            [DataMember] public string entity;
        }

        [DataContract]
        public class EntitiesListResponse : DefaultResponse
        {
            /// <summary>
            /// total_rows and num_entities are separate numbers, so a reply can report a total
            /// larger than the rows it carries.
            /// </summary>
            [DataMember] public int total_rows;
            [DataMember] public int num_entities;
            [DataMember] public EntitiesList[] entities;
        }


        [DataContract]
        public class EntitiesListModelsResponse : DefaultResponse
        {
            /// <summary>
            /// Carries model ids only, as ints, with total_rows and num_models reported separately.
            /// </summary>
            [DataMember] public int total_rows;
            [DataMember] public int num_models;
            [DataMember] public int[] models;
        }
        #region ORDERDES

        [DataContract]
        public class OrdersCreateResponse : DefaultResponse
        {
            /// <summary>
            /// Returns the new OrderId and its LocationId. The names are PascalCase, like every
            /// order type in this region.
            /// </summary>
            [DataMember] public int OrderId;
            [DataMember] public long LocationId;
        }

        [DataContract]
        public class OrdersInfo
        {
            /// <summary>
            /// One work order: type, status and priority as shorts, assignment data, three nullable
            /// dates that stay null when unset, notes, its location device and photo entries as
            /// strings.
            /// </summary>
            [DataMember] public int OrderId;
            [DataMember] public short TypeId;
            [DataMember] public short StatusId;
            [DataMember] public short Priority;
            [DataMember] public int AssignedTo;
            [DataMember] public string AssignedName;
            [DataMember] public DateTime? AssignedDate;
            [DataMember] public DateTime? UpdateDate;
            [DataMember] public DateTime? DueDate;
            [DataMember] public string Notes;
            /// <summary>
            /// Initialized so that an order built in code always has a LocationsDevice to fill.
            /// </summary>
            [DataMember] public LocationsDevice Local = new LocationsDevice();
            [DataMember] public string[] Photos;

        }

        [DataContract]
        public class OrdersConfig
        {
            /// <summary>
            /// Count/array pair of orders. OrdersListResponse has the same two members plus the
            /// inherited result.
            /// </summary>
            [DataMember] public int OrdersCount;
            [DataMember] public OrdersInfo[] Orders;
        }

        [DataContract]
        public class OrdersListResponse : DefaultResponse
        {
            [DataMember] public int OrdersCount;
            [DataMember] public OrdersInfo[] Orders;
        }

        [DataContract]
        public class OrdersListReport
        {
            /// <summary>
            /// Mixes auto-properties and fields, all marked DataMember, so all five members are
            /// serialized. CompleteStatistic is a decimal that arrives as sent; nothing here
            /// computes it from CompletedOrders and TotalOrders.
            /// </summary>
            [DataMember] public int UserId { get; set; }
            [DataMember] public string FullName { get; set; }
            [DataMember] public int TotalOrders;
            [DataMember] public int CompletedOrders;
            [DataMember] public decimal CompleteStatistic { get; set; }

        }

        [DataContract]
        public class OrdersListReportResponse : DefaultResponse
        {
            /// <summary>
            /// Overall statistic plus one OrdersListReport per user in Data.
            /// </summary>
            [DataMember] public decimal GlobalStatistic;
            [DataMember] public OrdersListReport[] Data;
        }

        [DataContract]
        public class OrderInfoPhoto
        {
            /// <summary>
            /// Photo metadata: name, path, date, size and NumBlocks, which pairs with
            /// OrdersDataPhotoResponse, whose entries each describe one block.
            /// </summary>
            [DataMember] public string Photo;
            [DataMember] public string Path;
            [DataMember] public DateTime PhotoDate;
            [DataMember] public int PhotoSize;
            [DataMember] public int NumBlocks;

        }

        [DataContract]
        public class OrdersListPhotoResponse : DefaultResponse
        {
            [DataMember] public int NumPhotos;
            [DataMember] public OrderInfoPhoto[] Photos;
        }

        [DataContract]
        public class OrdersDataPhotoResponse : DefaultResponse
        {
            /// <summary>
            /// One block of photo content: NumBlock identifies the block, NumBytes gives its stated
            /// byte count, and Data holds the bytes.
            /// </summary>
            [DataMember] public int NumBlock;
            [DataMember] public int NumBytes;
            [DataMember] public byte[] Data;
        }

        public class OrdersList
        {
            /// <summary>
            /// Same two members under the same names as OrdersConfig, without a result code. The
            /// class itself carries no DataContract attribute.
            /// </summary>
            [DataMember] public int OrdersCount;
            [DataMember] public OrdersInfo[] Orders;
        }
        #endregion

        [DataContract]
        public class BrandsInfoRequest
        {
            /// <summary>
            /// Base of the chain BrandsInfoRequest → BrandsInfo → ModelsInfo, so every model record
            /// repeats its brand name and brand_id.
            /// </summary>
            [DataMember] public string brand;
        }

        [DataContract]
        public class BrandsInfo : BrandsInfoRequest
        {
            [DataMember] public int brand_id;
        }

        [DataContract]
        public class BrandsInfoResponse : DefaultResponse
        {
            /// <summary>
            /// brands holds BrandsInfo entries, with no separate count member.
            /// </summary>
            [DataMember] public BrandsInfo[] brands;
        }

        [DataContract]
        public class BrandsListResponse : DefaultResponse
        {
            [DataMember] public int total_rows;
            [DataMember] public int num_brands;
            [DataMember] public BrandsInfo[] brands;
        }

        //MODELS
        [DataContract]
        public class ModelsInfo : BrandsInfo
        {
            /// <summary>
            /// Adds the model id and name, a decimal const_conv and decimal_places. decimal_places
            /// is a byte, so it ranges from 0 to 255.
            /// </summary>
            [DataMember] public int model_id;
            [DataMember] public string model;
            [DataMember] public decimal const_conv;
            [DataMember] public byte decimal_places;
        }

        [DataContract]
        public class ModelsListResponse : DefaultResponse
        {
            [DataMember] public int total_rows;
            [DataMember] public int num_models;
            [DataMember] public ModelsInfo[] models;
        }

        //ZONES
        [DataContract]
        public class ZonesListResponse : DefaultResponse
        {
            /// <summary>
            /// total_rows and num_zones are reported separately from the zones array.
            /// </summary>
            [DataMember] public int total_rows;
            [DataMember] public int num_zones;
            [DataMember] public ZonesInfo[] zones;
        }

        [DataContract]
        public class ZonesInfo : ZonesInfoRequest
        {
            /// <summary>
            /// Declared before its base ZonesInfoRequest; declaration order in the file does not
            /// matter in C#. It adds only zone_id.
            /// </summary>
            [DataMember] public int zone_id;
        }

        [DataContract]
        public class ZonesInfoRequest
        {
            [DataMember] public string zone;
            [DataMember] public string manager;
            [DataMember] public string submanager;
            /// <summary>
            /// group_id is an int, so it reads 0 when missing from incoming data.
            /// </summary>
            [DataMember(IsRequired = false)] public int group_id;
        }

        [DataContract]
        public class SubZonesListResponse : DefaultResponse
        {
            [DataMember] public int total_rows;
            [DataMember] public int num_subzones;
            [DataMember] public SubZonesInfo[] subzones;
        }

        [DataContract]
        public class SubZonesInfo : SubZonesInfoRequest
        {
            /// <summary>
            /// A subzone record that also carries its parent zone's id and name beside its own
            /// subzone_id.
            /// </summary>
            [DataMember] public int zone_id;
            [DataMember] public string zone;
            [DataMember] public int subzone_id;
        }

        [DataContract]
        public class SubZonesInfoRequest
        {
            [DataMember] public string subzone;
            [DataMember] public string manager;
            [DataMember] public string submanager;
        }

        [DataContract]
        public class ZonesReadResponse : DefaultResponse
        {
            /// <summary>
            /// data holds per-zone values, and old_data holds further per-zone sets grouped by year
            /// and month, with num_months as their stated count.
            /// </summary>
            [DataMember] public int num_zones;
            [DataMember] public ZoneValues[] data;
            [DataMember] public int num_months;
            [DataMember] public OldValues[] old_data;
        }

        public class OldValues
        {
            /// <summary>
            /// Each entry nests its own num_zones/data pair, the same shape as the top level of
            /// ZonesReadResponse.
            /// </summary>
            [DataMember] public int year;
            [DataMember] public int month;
            [DataMember] public int num_zones;
            [DataMember] public ZoneValues[] data;
        }

        [DataContract]
        public class ZoneValues
        {
            [DataMember] public int zone;
            /// <summary>
            /// value is a long, so large totals do not overflow int range.
            /// </summary>
            [DataMember] public long value;
        }
        //DEVICES
        [DataContract]
        public class DevicesFlags
        {
            /// <summary>
            /// installed is left out of output when null. pending and deleted have no DataMember,
            /// so in this data contract they are neither serialized nor filled from incoming data;
            /// they hold only values set in code.
            /// </summary>
            [DataMember(EmitDefaultValue = false)] public bool? installed;
            public bool? pending;

            public bool? deleted;
        }

        [DataContract]
        public class DevicesInfo : DevicesFlags
        {
            /// <summary>
            /// zone_id and subzone_id are nullable, so a device can be recorded without a zone.
            /// update_date and module_info are left out when null, and module_info nests a full
            /// ModulesInfo record.
            /// </summary>
            [DataMember] public long location_id;
            [DataMember] public string module_id;
            [DataMember] public string model;
            [DataMember] public int? zone_id;
            [DataMember] public string zone_description;
            [DataMember] public int? subzone_id; 
            [DataMember] public string subzone_description;
            [DataMember] public string install_date;
            [DataMember] public string notes;
            [DataMember(IsRequired = false, EmitDefaultValue = false)] 
            public string update_date;
            
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public ModulesInfo module_info;
        }

        [DataContract]
        public class DevicesConfig
        {
            /// <summary>
            /// Count/array pair of DevicesInfo records with no result code.
            /// </summary>
            [DataMember] public int num_devices;
            [DataMember] public DevicesInfo[] devices;
        }

        /// <summary>
        /// Adds nothing to DevicesListResponse: a separate type with identical members.
        /// </summary>
        [DataContract]
        public class DevicesInfoResponse : DevicesListResponse
        {
        }

        [DataContract]
        public class DevicesListResponse : DefaultResponse
        {
            [DataMember] public int num_devices;
            [DataMember] public DevicesData[] devices;
        }
        
        [DataContract]
        public class DevicesReadResponse : DefaultResponse
        {
            /// <summary>
            /// Paged device readings: total_readings and num_devices are stated counts reported
            /// beside the devices array.
            /// </summary>
            [DataMember] public int page_number;
            [DataMember] public int page_size;
            [DataMember] public int total_readings;
            [DataMember] public int num_devices;
            [DataMember] public DevicesData[] devices;
        }

        [DataContract]
        public class DevicesData : DevicesInfo
        {
            /// <summary>
            /// num_sensors and sensors are left out when 0 or null, so a device without sensors
            /// serializes with neither key.
            /// </summary>
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public int num_sensors;

            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public DevicesSensors[] sensors;
        }
        
        [DataContract]
        public class DevicesSensors
        {
            /// <summary>
            /// sensor_id, the description and readings are always written. The model and brand
            /// members are dropped when 0 or null.
            /// </summary>
            [DataMember] public int sensor_id;
            
            [DataMember] public string sensor_description;
            
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public int model_id;
            
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public string model_description;
            
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public int brand_id;
            
            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public string brand_description;
            
            [DataMember] public int num_readings;
            [DataMember] public SensorsReadings[] readings;
            //LOCAL READINGS
            public int total_read;
            public decimal const_conv;
            public decimal local_read;
            public string cr_date;
        }
        //MODULES
        [DataContract]
        public class ModulesFlags
        {
            /// <summary>
            /// Eight bool? module flags. A null flag is still written out explicitly.
            /// </summary>
            [DataMember] public bool? installed;
            [DataMember] public bool? pending;
            [DataMember] public bool? simcard;
            [DataMember] public bool? warehouse;
            [DataMember] public bool? calibration;
            [DataMember] public bool? upgrade;
            [DataMember] public bool? damaged;
            [DataMember] public bool? deleted;
        }

        [DataContract]
        public class ModulesInternals
        {
            /// <summary>
            /// Dates are kept as strings. charge_level is decimal? and signal_level is byte?, the
            /// same types used for battery and signal levels in the alarm module and reading
            /// records.
            /// </summary>
            [DataMember] public string hardware_id;
            [DataMember] public string firmware_id;
            [DataMember] public string simcard_id;
            [DataMember] public int? type_id;
            [DataMember] public int? status;
            [DataMember] public int? alarm_mask;
            [DataMember] public string inst_date;
            [DataMember] public string last_date;
            [DataMember] public decimal? charge_level;
            [DataMember] public byte? signal_level;
        }

        [DataContract]
        public class ModulesInfo
        {
            /// <summary>
            /// location_id is left out when 0. flags and info are optional nested objects left out
            /// when null. config_pending is a non-nullable bool, unlike ModulesFlags.pending.
            /// </summary>
            [DataMember] public string module_id;
            [DataMember] public string serial_id;
            [DataMember] public int entity_id;
            [DataMember] public int device_id;
            [DataMember(IsRequired = false, EmitDefaultValue = false)] public long location_id;
            [DataMember] public int sensors;
            [DataMember] public int count_interval;
            [DataMember] public int comm_interval;
            [DataMember] public int sensor_interval;
            [DataMember] public short connect_hour;
            [DataMember] public bool config_pending;
            [DataMember] public int user_id;
            [DataMember] public string userName;
            [DataMember] public string cr_date;
            [DataMember] public string notes;

            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public ModulesFlags flags;

            [DataMember(IsRequired = false, EmitDefaultValue = false)]
            public ModulesInternals info;
        }

        [DataContract]
        public class ModulesConfig
        {
            /// <summary>
            /// Count/array pair of modules. ModulesInfoResponse repeats it with the inherited
            /// result.
            /// </summary>
            [DataMember] public int num_modules;
            [DataMember] public ModulesInfo[] modules;
        }

        [DataContract]
        public class ModulesInfoResponse : DefaultResponse
        {
            [DataMember] public int num_modules;
            [DataMember] public ModulesInfo[] modules;
        }
        //SENSORS
        public enum SensorsTypes
        {
            /// <summary>
            /// Sensor kinds use only the high nibble (0x10 to 0x40 and 0xE0), so code &amp;
            /// SENSOR_MASK (0xF0) keeps the kind; for example, 0x23 &amp; 0xF0 = 0x20, which is
            /// TEMPERATURE_SENSOR. MAX_NUMBER_OF_SENSORS is 0x0F (15), which fits the low nibble.
            /// </summary>
            UNKNOWN_SENSOR = 0x00,
            WATER_SENSOR = 0x10,
            TEMPERATURE_SENSOR = 0x20,
            PRESSURE_SENSOR = 0x30,
            ELECTRICITY_SENSOR = 0x40,
            TEMPERATURE_MODULE = 0xE0,
            MAX_NUMBER_OF_SENSORS = 0x0F,

            SENSOR_MASK = 0xF0,
            /// <summary>
            /// Has the same value as WATER_SENSOR (0x10), so the two names are one value: equality
            /// tests cannot tell them apart, and ToString of 0x10 may return either name.
            /// </summary>
            SENSOR_MASK_COUNTER = 0x10
        }
        [DataContract]
        public class SensorsFlags
        {
            /// <summary>
            /// Nullable pending flag inherited by SensorsInfo. A null value is still written out.
            /// </summary>
            [DataMember] public bool? pending;
        }

        [DataContract]
        public class SensorsInfo : SensorsFlags
        {
            /// <summary>
            /// model_id, brand_id, local_read and period are nullable. local_read is a long here
            /// but a decimal in SensorsReadings and ReadingsDetails.
            /// </summary>
            [DataMember] public int sensor_id;
            [DataMember] public string sensor;
            [DataMember] public string module_id;
            [DataMember] public int? model_id;
            [DataMember] public string model;
            [DataMember] public int? brand_id;
            [DataMember] public string brand;
            [DataMember] public long? local_read;
            [DataMember] public int? period;
            [DataMember] public string hardware_id;
            [DataMember] public string cr_date;
        }

        [DataContract]
        public class SensorsConfig
        {
            [DataMember] public int num_sensors;
            [DataMember] public SensorsInfo[] sensors;
        }

        [DataContract]
        public class SensorsInfoResponse : DefaultResponse
        {
            /// <summary>
            /// num_sensors is the stated count of the SensorsInfo entries, reported beside the
            /// inherited result.
            /// </summary>
            [DataMember] public int num_sensors;
            [DataMember] public SensorsInfo[] sensors;
        }

        [DataContract]
        public class SensorsReadings
        {
            /// <summary>
            /// One reading with its date as a string. partial is left out when null. details holds
            /// ReadingsDetails entries, each with its own date_time, and num_details is their
            /// stated count.
            /// </summary>
            [DataMember] public string date;
            [DataMember] public decimal local_read;
            [DataMember(EmitDefaultValue = false)] public decimal? partial;
            [DataMember] public decimal? battery_level;
            [DataMember] public byte? signal_level;
            [DataMember] public int num_details;
            [DataMember] public ReadingsDetails[] details;
        }

        [DataContract]
        public class ReadingsDetails
        {
            /// <summary>
            /// A detail entry: time, decimal reading and an optional partial that is omitted when
            /// null.
            /// </summary>
            [DataMember] public string date_time;
            [DataMember] public decimal local_read;
            [DataMember(EmitDefaultValue = false)] public decimal? partial;
        }

        [DataContract]
        public class InvoicesInfo
        {
            /// <summary>
            /// The ids are nullable, while deleted is a plain bool that reads false when absent.
            /// modules lists module ids as strings, with num_modules as their stated count.
            /// </summary>
            [DataMember] public int? invoice_id;
            [DataMember] public int? entity_id;
            [DataMember] public int? type_id;
            [DataMember] public bool deleted;
            [DataMember] public string username;
            [DataMember] public string guide;
            [DataMember] public string carrier;
            [DataMember] public string cr_date;
            [DataMember] public string update_date;
            [DataMember] public string notes;
            [DataMember] public int num_modules;
            [DataMember] public string[] modules;
        }

        [DataContract]
        public class InvoicesConfig
        {
            /// <summary>
            /// The array member is named invoice here but invoices in InvoicesListResponse, so the
            /// two shapes are not interchangeable on the wire.
            /// </summary>
            [DataMember] public int num_invoices;
            [DataMember] public InvoicesInfo[] invoice;
        }

        /// <summary>
        /// Adds nothing to InvoicesListResponse: a separate type with identical members.
        /// </summary>
        [DataContract]
        public class InvoicesInfoResponse : InvoicesListResponse
        {
        }

        [DataContract]
        public class InvoicesListResponse : DefaultResponse
        {
            [DataMember] public int num_invoices;
            [DataMember] public InvoicesInfo[] invoices;
        }

        [DataContract]
        public class InvoicesCreateResponse : DefaultResponse
        {
            /// <summary>
            /// Id of the newly created invoice.
            /// </summary>
            [DataMember] public int invoice_id;
        }

        //GENERIC
        [DataContract]
        public class DefaultResponse
        {
            /// <summary>
            /// result starts as E_OK when a response is built in code. EmitDefaultValue=true, which
            /// is also the default, keeps it in output even when it holds the zero value E_UNKNOWN.
            /// </summary>
            [DataMember(EmitDefaultValue = true)]
            public ErrorCode result = ErrorCode.E_OK;

            /// <summary>
            /// Read-only text derived from result. The empty private setter lets status be a data
            /// member while discarding any incoming value, so status always matches result.
            /// </summary>
            [DataMember]
            public string status
            {
                get
                {
                    var status = this.result.ToString();
                    // Drops the two-character prefix and turns underscores into spaces:
                    // E_TOKEN_EXPIRED becomes TOKEN EXPIRED, and E_OK becomes OK. The length test
                    // keeps Substring from running on names of two characters or fewer.
                    return status.Length > 2 ? status.Substring(2).Replace('_', ' ') : status;
                }
                private set { }
            }
        }
        [DataContract]
        public class CmdResponse : DefaultResponse
        {
            /// <summary>
            /// Adds a string id to the standard result and status.
            /// </summary>
            [DataMember] public string id;
        }
        #endregion

        /// <summary>
        /// Values are explicit, so declaration order does not matter; E_INVALID_LOGIN (110) is
        /// listed before E_TOKEN_INVALID (100). E_UNKNOWN is 0, the value of any unset ErrorCode.
        /// DefaultResponse.status always cuts the first two characters of a name, so a new member
        /// needs the E_ prefix to read correctly.
        /// </summary>
        [DataContract] public enum ErrorCode
        {
            [EnumMember]E_UNKNOWN = 0,
            [EnumMember]E_OK = 200,
            [EnumMember]E_INVALID_LOGIN = 110,
            [EnumMember]E_TOKEN_INVALID = 100,
            [EnumMember]E_TOKEN_EXPIRED = 101,
            [EnumMember]E_INVALID_LOCATION = 467,
            [EnumMember]E_INVALID_ORDER = 490,
            [EnumMember]E_INVALID_ORDER_CONFIG = 491,
            [EnumMember]E_INVALID_ENTITY = 471,
            [EnumMember]E_INVALID_MODULE = 472,
            [EnumMember]E_INVALID_DEVICE = 475,
            [EnumMember]E_INVALID_DEVICE_CONFIG = 480,
            [EnumMember]E_INVALID_LOCAL_READING = 481,
            [EnumMember]E_INSTALLATION_TIMEOUT = 598,
            [EnumMember]E_HTTP_ERROR = 500
        }

        /// <summary>
        /// Has no explicit values, so members are numbered from 0 in declaration order (UsersLogin
        /// = 0, OrdersList = 1, and so on). Inserting a member in the middle shifts every later
        /// number, which matters wherever these are stored or compared as integers.
        /// </summary>
        public enum RestCommands
        {
            UsersLogin,
            OrdersList,
            OrdersListReport,
            OrdersConfig,
            OrdersClear,
            BrandsList,
            LocationsInfo,
            PhotosInfo,
            PhotosCreate,
            PhotosList,
            //ALARMS
            AlarmsListConfig,
            AlarmsList,
            AlarmsConfig,
            AlarmsInfoConfig,
            //MODULES
            ModulesListConfig,
            ModulesConfig,
            GetPosByAddress,
            GetAddressByPos,
            DevicesRead,
            DevicesConfig,
            DevicesList,
            DevicesListConfig
        }

        public enum OrdersType
        {
            /// <summary>
            /// Explicit values from 0 to 4. Unknown is 0, the value an unset OrdersType holds.
            /// </summary>
            Unknown = 0,
            Install = 1,
            Read = 2,
            Repair = 3,
            Uninstall = 4
        }
        public enum GetOrdersMode
        {
            /// <summary>
            /// AllOrder is 0, the default, so an unset mode means AllOrder.
            /// </summary>
            AllOrder = 0,
            PendingOrders = 1
        }
    }
}
