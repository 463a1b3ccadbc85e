/*
 * Checks the Configuration pages for reports and alarms and the map pins by driving the device
 * process against a server process. One test instead checks the mapping from local configuration
 * rows to server types under a fixed culture. OpenConfig logs in when given a user, goes through
 * menu, Configuração and the Alarms or Reports button, then searches a location and returns the
 * output awaited after the search. Pick selects a picker option by its index. Saved settings are
 * checked by reopening them, either from a second phone against the same server or on the same
 * phone.
 */
using System;
using System.Globalization;
using FreezerReader.LocalDb.Tables;
using Xunit;

namespace FreezerReader.Tests
{
    // J12 map of a location, J13 configure reporting and alarms: through the device and the server.
    public class ConfigTests
    {
        // Logs in and opens Configuration → Alarms or Reports for a location.
        static string OpenConfig(Phone phone, string user, string password, string type, string location, params string[] texts)
        {
            // A null user skips login for a phone that is already logged in.
            if (user != null)
                phone.Login(user, password, "(NewInstall) ===");
            phone.Do("menu", "menu:");
            phone.Tap("button: Configuração", "(ConfigStart) ===");
            phone.Tap(type == "Alarms" ? "button_alarm" : "button_report", "---");
            phone.Type("Local", location);
            // The returned text is the output since the search tap, which tests search for
            // expected rows.
            return phone.Tap("blue_search", texts);
        }

        /// <summary>
        /// The picker is found by its label prefix. The option index counts from 0, as listed in
        /// braces on the picker line.
        /// </summary>
        static void Pick(Phone phone, string picker, int index, string shown) =>
            phone.Do($"pick {phone.Number("picker (" + picker)} {index}", shown);

        [Fact]
        public void ReportsShowTheLocationsPeriodsAndSavingSendsThemToTheServer()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            // Each picker line shows the current value, followed by its options numbered from 0 in
            // braces.
            OpenConfig(phone, "super", "super123", "Reports", "1001", "(Configurations) ===", "M1001",
                "picker (Frequência de comunicação): 1 dia {0=24 minutos", "picker (Frequência de leitura): 15 minutos {0=1 segundo");
            // Option 3 of the communication picker is 6 hours, and option 5 of the reading picker
            // is 1 hour.
            Pick(phone, "Frequência de comunicação", 3, "comunicação): 6 horas");
            Pick(phone, "Frequência de leitura", 5, "leitura): 1 hora");
            phone.Tap("blue_save", "(ConfigStart) ===");
            // a cleared location is refused
            phone.Type("entry (Local)", "1001");
            phone.Type("entry (Local)", "");
            phone.Tap("blue_search", "toast: Local inválido", "(ConfigStart) ===");
            Assert.DoesNotContain("error:", phone.Recent);
            // A second phone with new storage logs in afresh, so the saved periods can only come
            // from the server.
            using var other = new Phone(server.Url);
            OpenConfig(other, "super", "super123", "Reports", "1001", "comunicação): 6 horas", "leitura): 1 hora");
        }

        [Fact]
        public void ConfigurationsMappedForTheServerKeepTheDateFormatAndTheModuleWhateverThePhonesCulture()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under the invariant culture the dates must still come out day first with slashes.
            // The finally block restores the culture for the tests that follow.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var changed = new DateTime(2026, 12, 25, 9, 30, 0);
                var alarm = MapClasses.Mapper.Map<DataTypes.AlarmsInfo>(new AlarmsConfigLocal { LastChangedDate = changed });
                var device = new DevicesConfigLocal
                {
                    ModuleId = "M1001", ReadingInterval = 900, ConnectInterval = 1440, ConnectHour = 8, ConnectMin = 15, LastChangedDate = changed,
                    UserIdChanged = 1, UserNameChanged = "super", Pending = true
                };
                var module = MapClasses.Mapper.Map<DataTypes.ModulesInfo>(device);
                var data = MapClasses.Mapper.Map<DataTypes.DevicesData>(device);
                Assert.Equal(new[] { "25/12/2026 09:30:00", "25/12/2026 09:30:00", "25/12/2026 09:30:00" }, new[] { alarm.config_date, module.cr_date, data.update_date });
                var info = data.module_info;
                // ConnectHour 8 and ConnectMin 15 are combined as 8 * 100 + 15 = 815 in
                // connect_hour. Pending is carried into flags.pending.
                Assert.Equal(("M1001", 900, 1440, (short)815, 1, "super", (bool?)true), (info.module_id, info.count_interval, info.comm_interval, info.connect_hour, info.user_id, info.userName, info.flags?.pending));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MapShowsThePinFromAnOrderAndFromItsConfigurationGeocodedWithoutCoordinates()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("super", "super123", "(NewInstall) ===");
            phone.Do("menu", "menu:");
            phone.Tap("button: Resumo", "(Achievement) ===", "1006");
            phone.Tap("1006", "(OrderDetails) ===");
            // The pin of order 1006 shows its address and the coordinates 41.148,-8.611.
            phone.Tap("blue_map", "pin Local = 1006 (Avenida dos Aliados 30, 4000-064 Porto, Portugal) at 41.148,-8.611");
            phone.Tap("toolbar_back", "(OrderDetails) ===");
            phone.Tap("burger_config", "(Configurations) ===", "label: 1006", "label: M1006");
            // The configuration page of the same location must put the pin at the same
            // coordinates.
            phone.Tap("blue_map", "pin Local = 1006", "at 41.148,-8.611");
        }

        [Fact]
        public void OptionsAndAlarmTypesFollowTheUsersMasks()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            // User zone1 sees one alarm type, and Movimento is left out.
            var screen = OpenConfig(phone, "zone1", "zone1pw", "Alarms", "1001", "(Configurations) ===", "list: 1 rows");
            Assert.Contains("Limite ultrapassado | order_live | order_repeat", screen);
            Assert.DoesNotContain("Movimento", screen);
            // Each report picker of zone1 offers two options.
            phone.Tap("button: Relatórios", "comunicação): 1 dia {0=1 hora, 1=1 dia}", "leitura): 15 minutos {0=15 minutos, 1=1 hora}");
            using var super = new Phone(server.Url);
            // User super sees all three alarm types for the same location.
            OpenConfig(super, "super", "super123", "Alarms", "1001", "list: 3 rows", "Movimento", "Limite ultrapassado", "Falha de energia");
        }

        [Fact]
        public void ALocationWithoutConfigurationShowsTheEntityDefaultsAndSavingThemSendsThem()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            // Location 1002 has no configuration of its own, so the three rows hold the entity
            // defaults.
            OpenConfig(phone, "super", "super123", "Alarms", "1002", "list: 3 rows", "state_complete | Movimento | order_delay",
                "Limite ultrapassado | order_delay | order_repeat");
            // the map and back keep the Alarms tab
            phone.Tap("blue_map", "=== GoogleMaps");
            // Returning from the map keeps the Alarms tab and its three rows.
            phone.Tap("toolbar_back", "(Configurations) ===", "list: 3 rows");
            phone.Tap("Movimento", "switch");
            // This toggles the element numbered one past the line that contains "Prioridade".
            phone.Do($"toggle {int.Parse(phone.Number("Prioridade")) + 1}", "---");
            phone.Tap("blue_next", "state_verifying | Movimento | order_live");
            phone.Tap("blue_save", "(ConfigStart) ===");
            // Reopening on the same phone, without logging in again, must show the saved values.
            OpenConfig(phone, null, null, "Alarms", "1002", "list: 3 rows", "state_verifying | Movimento | order_live",
                "state_verifying | Limite ultrapassado");
        }

        [Fact]
        public void MapUsesTheCoordinatesAndWithoutPositionShowsItsToast()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("super", "super123", "(NewInstall) ===");
            phone.Do("menu", "menu:");
            phone.Tap("button: Resumo", "(Achievement) ===", "1005");
            // The server stops after the Achievement page has loaded. The details and map below
            // are shown with no server to answer.
            server.Dispose();
            phone.Tap("1001", "(OrderDetails) ===", "label: 1001");
            phone.Tap("blue_map", "pin Local = 1001 (Rua Augusta 12) at 38.7107,-9.1366");
            phone.Tap("toolbar_back", "(OrderDetails) ===");
            phone.Tap("toolbar_back", "(Achievement) ===");
            phone.Tap("1005", "(OrderDetails) ===", "label: 1005");
            // Order 1005 has no position, so the map gives a toast and the page stays on
            // OrderDetails.
            phone.Tap("blue_map", "toast: Posição do local não disponível", "(OrderDetails) ===");
        }
    }
}
