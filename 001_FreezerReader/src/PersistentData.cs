/*
 * Keeps the logged-in user's session values and three stored values (a registration id and two
 * connection times), persisted across app runs in Xamarin.Forms application properties. The
 * password is held in Xamarin.Essentials SecureStorage. A static constructor loads everything once
 * into fields and an in-memory string cache. The getters read only that cache, parsing numeric
 * values with fallbacks. SetData replaces the session by clearing it first and then refilling the
 * cache. Application.Current must exist before first use, since the static constructor reads its
 * properties.
 */
using Prism;
using Prism.Ioc;
using Prism.Modularity;
using System.Collections.Generic;
using Xamarin.Forms;
using Prism.Unity.Forms;
using Xamarin.Essentials;


namespace FreezerReader
{
    using ExtensionMethods;

    /// <summary>
    /// Plain carrier passed to SetData and returned by GetData. Every member is a string, numeric
    /// ones included; the getters parse them later.
    /// </summary>
    public class PersistentDataInfo
    {
        public string UserName;
        public string UserId;
        public string Password;
        public string Token;
        public string UserFullName;
        public string Entity;
        public string ProfileId;
        public string Profile;
        public string Language;
        public string AlarmsMask;
        public string ReportsMask;
        public PersistentDataInfo()
        {
        }
    }

    public static class PersistentData
    {
        /// <summary>
        /// Mirror of the stored session values, keyed by the property names below. Every session
        /// getter reads from here, not from the application properties.
        /// </summary>
        static readonly Dictionary<string, string> dataCache = new Dictionary<string, string>();
        const string APP_REGISTRATION = "app_reg";
        const string LAST_REMOTE_CONN = "last_conn";
        const string LAST_CONN_ERROR = "last_error";
        const string USER_PROPERTY = "login";
        const string USRID_PROPERTY = "userid";
        const string PASSWORD_PROP = "pwd";
        const string TOKEN_PROPERTY = "token";
        const string USER_FULL_NAME_PROP = "uname";
        const string ENTITY_PROP = "ent";
        const string PROFILE_ID_PROP = "prId";
        const string PROFILE_PROP = "prof";
        const string LANGUAGE_PROP = "lang";
        const string ALARMSMASK_PROP = "alarms_mask";
        const string REPORTSMASK_PROP = "reports_mask";
        /// <summary>
        /// Backing fields for the three values kept outside the cache, so ClearData never removes
        /// their stored keys.
        /// </summary>
        static int registrationId = 0;
        static System.DateTime lastConnection = new System.DateTime(), lastConnError = new System.DateTime();
        public static int RegistrationId
        {
            get { return registrationId; }
            set
            {
                registrationId = value;
                // Remove then Add replaces the stored value, since Add alone throws on an existing
                // key. The value is stored as text for the static constructor to parse back. The
                // save is started but not awaited.
                if (Application.Current.Properties.ContainsKey(APP_REGISTRATION))
                    { Application.Current.Properties.Remove(APP_REGISTRATION); }
                Application.Current.Properties.Add(APP_REGISTRATION, value.ToString());
                PrismApplicationBase.Current.SavePropertiesAsync();
            }
        }
        public static System.DateTime LastConnection
        {
            get { return lastConnection; }
            set
            {
                lastConnection = value;
                if (Application.Current.Properties.ContainsKey(LAST_REMOTE_CONN))
                { Application.Current.Properties.Remove(LAST_REMOTE_CONN); }
                Application.Current.Properties.Add(LAST_REMOTE_CONN, value.ToString());
                PrismApplicationBase.Current.SavePropertiesAsync();
            }
        }
        public static System.DateTime LastConnError
        {
            get { return lastConnError; }
            set
            {
                lastConnError = value;
                if (Application.Current.Properties.ContainsKey(LAST_CONN_ERROR))
                { Application.Current.Properties.Remove(LAST_CONN_ERROR); }
                Application.Current.Properties.Add(LAST_CONN_ERROR, value.ToString());
                PrismApplicationBase.Current.SavePropertiesAsync();
            }
        }

        static PersistentData()
        {
            // Assigning through the properties rather than the fields means every load writes the
            // values back and starts a save. Missing entries fall back to 0 and 2001-01-01
            // 00:00:00. Dates are written with ToString and read with Parse, both using the
            // current culture, so the round trip relies on that culture staying the same between
            // runs.
            if (Application.Current.Properties.ContainsKey(APP_REGISTRATION))
            { RegistrationId = int.Parse((string)Application.Current.Properties[APP_REGISTRATION]); }
            else { RegistrationId = 0; }
            if (Application.Current.Properties.ContainsKey(LAST_REMOTE_CONN))
            { LastConnection = System.DateTime.Parse((string)Application.Current.Properties[LAST_REMOTE_CONN]); }
            else { LastConnection = System.DateTime.Parse("2001-01-01 00:00:00"); }
            if (Application.Current.Properties.ContainsKey(LAST_CONN_ERROR))
            { LastConnError = System.DateTime.Parse((string)Application.Current.Properties[LAST_CONN_ERROR]); }
            else { LastConnError = System.DateTime.Parse("2001-01-01 00:00:00"); }


            // Only keys present in storage enter the cache. An indexer read of a missing key later
            // throws KeyNotFoundException.
            if (Application.Current.Properties.ContainsKey(USER_PROPERTY))
            { dataCache.Add(USER_PROPERTY, (string)Application.Current.Properties[USER_PROPERTY]); }
            if (Application.Current.Properties.ContainsKey(USRID_PROPERTY))
            { dataCache.Add(USRID_PROPERTY, (string)Application.Current.Properties[USRID_PROPERTY]); }
            // Blocks on the async SecureStorage read. A null result, meaning no stored password,
            // fails the pattern match and leaves the key out of the cache.
            if (SecureStorage.GetAsync(PASSWORD_PROP).Result is string password)
            { dataCache.Add(PASSWORD_PROP, password); }
            if (Application.Current.Properties.ContainsKey(TOKEN_PROPERTY))
            { dataCache.Add(TOKEN_PROPERTY, (string)Application.Current.Properties[TOKEN_PROPERTY]); }
            if (Application.Current.Properties.ContainsKey(USER_FULL_NAME_PROP))
            { dataCache.Add(USER_FULL_NAME_PROP, (string)Application.Current.Properties[USER_FULL_NAME_PROP]); }
            if (Application.Current.Properties.ContainsKey(PROFILE_ID_PROP))
            { dataCache.Add(PROFILE_ID_PROP, (string)Application.Current.Properties[PROFILE_ID_PROP]); }
            if (Application.Current.Properties.ContainsKey(PROFILE_PROP))
            { dataCache.Add(PROFILE_PROP, (string)Application.Current.Properties[PROFILE_PROP]); }
            if (Application.Current.Properties.ContainsKey(LANGUAGE_PROP))
            { dataCache.Add(LANGUAGE_PROP, (string)Application.Current.Properties[LANGUAGE_PROP]); }
            if (Application.Current.Properties.ContainsKey(ENTITY_PROP))
            { dataCache.Add( ENTITY_PROP, (string)Application.Current.Properties[ENTITY_PROP]); }
            if (Application.Current.Properties.ContainsKey(ALARMSMASK_PROP))
            { dataCache.Add(ALARMSMASK_PROP, (string)Application.Current.Properties[ALARMSMASK_PROP]); }
            if (Application.Current.Properties.ContainsKey(REPORTSMASK_PROP))
            { dataCache.Add(REPORTSMASK_PROP, (string)Application.Current.Properties[REPORTSMASK_PROP]); }
        }

        public static PersistentDataInfo GetData()
        {
            // The check is made against the stored properties, but the values come from the cache.
            // Every key except the password is read with the indexer, so each one must be cached.
            // A null return means no user is stored.
            if(Application.Current.Properties.ContainsKey(USER_PROPERTY))
            {
                return new PersistentDataInfo()
                {
                    UserName = dataCache[USER_PROPERTY],
                    UserId = dataCache[USRID_PROPERTY],
                    Password = dataCache.GetValueOrDefault(PASSWORD_PROP),
                    Token = dataCache[TOKEN_PROPERTY],
                    UserFullName = dataCache[USER_FULL_NAME_PROP],
                    Profile = dataCache[PROFILE_PROP],
                    Entity = dataCache[ENTITY_PROP],
                    Language = dataCache[LANGUAGE_PROP],
                    ProfileId = dataCache[PROFILE_ID_PROP],
                    AlarmsMask = dataCache[ALARMSMASK_PROP],
                    ReportsMask = dataCache[REPORTSMASK_PROP]
                };
            }
            return  null;
        }

        public static async void SetData(PersistentDataInfo data)
        {
            // ClearData is async void and is not awaited here. Its property removal, cache clear
            // and secure storage removal all run synchronously before its first await, so the
            // cache is already empty when the calls below refill it.
            ClearData();
            dataCache.SetValue(USER_PROPERTY, data.UserName);
            dataCache.SetValue(USRID_PROPERTY, data.UserId);
            dataCache[PASSWORD_PROP] = data.Password;
            dataCache.SetValue(TOKEN_PROPERTY, data.Token);
            dataCache.SetValue(USER_FULL_NAME_PROP, data.UserFullName);
            dataCache.SetValue(PROFILE_PROP, data.Profile);            
            dataCache.SetValue(ENTITY_PROP, data.Entity);
            dataCache.SetValue(LANGUAGE_PROP, data.Language);
            dataCache.SetValue(PROFILE_ID_PROP, data.ProfileId);
            dataCache.SetValue(ALARMSMASK_PROP, data.AlarmsMask);
            dataCache.SetValue(REPORTSMASK_PROP, data.ReportsMask);
            // the password only in the phone's secure storage, never in the application properties
            await SecureStorage.SetAsync(PASSWORD_PROP, data.Password);
            // Because the method is async void, callers get control back at the first await and
            // cannot observe anything that happens after it.
            await PrismApplicationBase.Current.SavePropertiesAsync();            
        }
        
        public static string GetToken()
        {
            // Null when no token is cached.
            return dataCache.GetValueOrDefault(TOKEN_PROPERTY);
        }
        public static int GetProfile()
        {
            // Example: a cached "12" gives 12, while a missing or non-numeric value gives -1. The
            // other numeric getters fall back to 0 instead.
            if (int.TryParse(dataCache.GetValueOrDefault(PROFILE_ID_PROP), out int prof))
            {
                return prof;
            }
            else
            {
                return -1;  //error
            }
        }
        public static int GetUserId()
        {
            if (int.TryParse(dataCache.GetValueOrDefault(USRID_PROPERTY), out int usrId))
            {
                return usrId;
            }
            else
            {
                return 0;  //error
            }
        }
        public static int GetAlarmsMask()
        {
            if (int.TryParse(dataCache.GetValueOrDefault(ALARMSMASK_PROP), out int alarmsMask))
            {
                return alarmsMask;
            }
            else
            {
                return 0;  //error
            }
        }
        public static int GetReportsMask()
        {
            if (int.TryParse(dataCache.GetValueOrDefault(REPORTSMASK_PROP), out int reportsMask))
            {
                return reportsMask;
            }
            else
            {
                return 0;  //error
            }
        }
        public static string GetUserName()
        {
            return dataCache.GetValueOrDefault(USER_PROPERTY);
        }
        public static string GetUserFullName()
        {
            return dataCache.GetValueOrDefault(USER_FULL_NAME_PROP);
        }
        public static async void ClearData()
        {
            // Only keys currently in the cache are removed from the stored properties, so app_reg,
            // last_conn and last_error survive a clear.
            foreach (var key in dataCache.Keys)
            {
                if (Application.Current.Properties.ContainsKey(key))
                { Application.Current.Properties.Remove(key); }
            }
            dataCache.Clear();
            // The password is removed from secure storage even when it was never cached.
            SecureStorage.Remove(PASSWORD_PROP);
            await PrismApplicationBase.Current.SavePropertiesAsync();
        }

    }
}
