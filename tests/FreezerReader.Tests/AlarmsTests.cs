/*
 * Checks the alarm pages, the supervisor report, the alarm receiver and the help popups by driving
 * the device process against a server process. One test instead calls AlarmsModel's private row
 * builder through reflection. Supervisor logs in as super and opens Alarmes from the menu. Tests
 * assert on two views of the output: phone.Screen, the output from the last "=== " header, gives
 * row order and content. phone.Recent, the output since the last command, shows that a step
 * printed no error. The server's alarm data feeds every count checked here, such as four rows and
 * three pending.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Threading;
using FreezerReader.LocalDb.Tables;
using FreezerReader.Models;
using Xunit;
using static FreezerReader.DataTypes;

namespace FreezerReader.Tests
{
    // J14 alarms list, J15 process an alarm, J16 supervisor report, J17 background alarm notification, J18 help popups.
    public class AlarmsTests
    {
        /// <summary>
        /// LoggedInPhone has already enrolled the phone and logged in. Then runs the menu steps and
        /// disposes the phone if one fails, so a failed setup leaves no process running.
        /// </summary>
        static Phone Supervisor(Server server) => Phone.LoggedInPhone(server.Url, "super", "super123").Then<Phone>(phone =>
        {
            phone.Do("menu", "menu:");
            phone.Tap("Alarmes", "=== Alarmes (Alarms)", "list: 4 rows");
        });

        [Fact]
        public void AlarmsListShowsOneRowPerLocationNewestFirstAndARowOpensItsAlarms()
        {
            using var server = new Server();
            using var phone = Supervisor(server);
            // the server holds two alarms of 1001: one row, the newest (unprocessed, red)
            var screen = phone.Screen;
            // The " |" after the number keeps the check to the row of location 1001 itself. The
            // server holds two alarms for 1001, yet only one row may show.
            Assert.Single(screen.Split('\n'), l => l.Contains("row: 1001 |"));
            Assert.Contains("1001 | THRESHOLD_LIMIT_DETECTED", screen);
            // Positions on the screen give the order: 1001 above 1002, and 1006 above 1003.
            Assert.True(screen.IndexOf("row: 1001") < screen.IndexOf("row: 1002") && screen.IndexOf("row: 1006") < screen.IndexOf("row: 1003"));
            Assert.Contains("(Green) | Energia reposta", screen);
            phone.Tap("row: 1001", "=== Detalhes do alarme (AlarmDetails)", "Limite ultrapassado", "list: 2 rows", "blue_save");
            // the refresh button reloads the alarms of this location only
            phone.Tap("refresh_", "list: 2 rows");
            Assert.DoesNotContain("error:", phone.Recent);
        }

        [Fact]
        public void ProcessingTheLiveAlarmIsRecordedAndTheNextNotificationIsNotCritical()
        {
            using var server = new Server();
            using var phone = Supervisor(server);
            // opening changes nothing; cancel takes back the processed switch
            phone.Tap("row: 1001", "button (disabled): blue_save");
            // The switch is toggled through its element number, looked up on the current screen,
            // rather than tapped.
            phone.Do("toggle " + phone.Number("switch:"), "switch: on");
            // Cancel takes the switch back to off and disables Save again.
            phone.Tap("blue_cancel", "switch: off", "button (disabled): blue_save");
            Assert.DoesNotContain("error:", phone.Recent);
            phone.Do("toggle " + phone.Number("switch:"), "switch: on");
            phone.Tap("blue_notes", "editor:");
            phone.Type("editor:", "Porta fechada");
            phone.Tap("blue_exit", "blue_save");
            // Saving returns to the list, where the row of 1001 now shows green with the new note.
            phone.Tap("blue_save", "toast: Alarme guardado", "=== Alarmes (Alarms)", "(Green) | Porta fechada");
            Assert.Contains(phone.Screen.Split('\n'), l => l.Contains("row: 1001 |") && l.Contains("(Green) | Porta fechada"));
            // the receiver reads the server: 2 pending, none live
            phone.Do("home", "(app in background)");
            phone.Do("alarm", "(app in background)");
            phone.Do("notifications", "Total Pending = 2");
            // With 1001 processed there are 2 pending alarms and 0 critical ones, so the sound is
            // "Play Notification" instead of "Play Alarm Start".
            phone.Do("log", "Alarms Pending = 2 : Critical = 0", "Play Notification");
        }

        [Fact]
        public void AnAlarmProcessedWithoutANoteSendsNoneAndCancelBringsBackTheNote()
        {
            using var server = new Server();
            using var phone = Supervisor(server);
            phone.Tap("row: 1002", "blue_save");
            phone.Do("toggle " + phone.Number("switch:"), "switch: on");
            phone.Tap("blue_save", "toast: Alarme guardado", "=== Alarmes (Alarms)");
            // Api logs in as super for entity 101 and sends the token header, so the server's own
            // record of the save is read back.
            var alarm = server.Api("AlarmsList/1002/-/-/-/-/-/-/-/1/10", null, "super", "super123").GetProperty("alarms")[0];
            Assert.True(alarm.GetProperty("processed").GetBoolean());
            // No note was typed, so notes must be a JSON null rather than an empty string.
            Assert.Equal(JsonValueKind.Null, alarm.GetProperty("notes").ValueKind);
            phone.Tap("row: 1003", "blue_save");
            phone.Tap("blue_notes", "editor: Energia reposta");
            phone.Type("editor:", "Outra nota");
            phone.Tap("blue_exit", "blue_save");
            // Cancel drops the typed note, so the editor opened again shows the original "Energia
            // reposta".
            phone.Tap("blue_cancel", "---");
            phone.Tap("blue_notes", "editor: Energia reposta");
        }

        [Fact]
        public void SupervisorReportShowsGlobalCompletionAndSortableTechnicianRows()
        {
            using var server = new Server();
            // LoggedIn returns the Home of a closed phone logged in as super, and the page
            // argument opens the Supervisor page directly.
            using var phone = new Phone(server.Url, "Supervisor", Phone.LoggedIn(server.Url, "super", "super123"));
            // The global figure is (1 + 2) done of (5 + 4) orders, that is 3 of 9 = 33.3 %. Per
            // technician it is 1/5 = 20.0 % and 2/4 = 50.0 %.
            phone.WaitFor("=== Gestão (Supervisor)", "Execução global", "33.3 %", "list: 2 rows");
            // by execution first: tech1 1 of 5 done, tech2 2 of 4
            Assert.True(phone.Screen.IndexOf("2 | Tiago Tecnico | 20.0 %") < phone.Screen.IndexOf("3 | Teresa Tecnica | 50.0 %"));
            phone.Tap("Nome", "list: 2 rows");
            Assert.True(phone.Screen.IndexOf("Teresa") < phone.Screen.IndexOf("Tiago"));
            // The first tap on Id sorts by ascending id (2 before 3), and the second tap reverses
            // that order.
            phone.Tap("Id", "list: 2 rows");
            Assert.True(phone.Screen.IndexOf("Tiago") < phone.Screen.IndexOf("Teresa"));
            phone.Tap("Id", "list: 2 rows");
            Assert.True(phone.Screen.IndexOf("Teresa") < phone.Screen.IndexOf("Tiago"));
            // without the server the report is empty, and sorting it is no fault
            phone.Dispose();
            server.Dispose();
            using var offline = new Phone(server.Url, "Supervisor", phone.Home);
            offline.WaitFor("=== Gestão (Supervisor)", "list: 0 rows");
            offline.Tap("Id", "list: 0 rows");
            // Output holds the whole output of the process, so no error may appear at any point.
            Assert.DoesNotContain("error:", offline.Output);
        }

        [Fact]
        public void AlarmInTheBackgroundPostsThePendingCountAndOpensAlarms()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            // in the foreground the receiver posts nothing
            phone.Do("alarm", "(NewInstall) ===");
            phone.Do("notifications", "no notifications");
            phone.Do("home", "(app in background)");
            phone.Do("alarm", "(app in background)");
            phone.Do("notifications", "[1] notification: Alarms | Total Pending = 3");
            phone.Do("log", "Alarms Pending = 3 : Critical = 1", "Play Alarm Start");
            // Opening the first notification leads to the Alarms page with all four rows.
            phone.Do("open 1", "=== Alarmes (Alarms)", "list: 4 rows");
        }

        [Fact]
        public void TheReceiverLogsInAgainWhenTheTokenExpired()
        {
            // Tokens live one second. The 1.5-second sleep lets the token expire before the
            // receiver calls the server, so the log must show a new token and a successful retry.
            using var server = new Server(("FREEZER_TOKEN_SECONDS", "1"));
            using var phone = new Phone(server.Url);
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            Thread.Sleep(1500);
            phone.Do("home", "(app in background)");
            phone.Do("alarm", "(app in background)");
            phone.Do("log", "Alarm Token Update", "Alarm Retry Result : E_OK", "Alarms Pending = 3 : Critical = 1");
            phone.Do("notifications", "Total Pending = 3");
        }

        [Fact]
        public void HelpPopupsOpenFromTheQuestionButtonAndCloseByTheirButton()
        {
            using var server = new Server();
            string home;
            // The block closes the supervisor phone before a second phone reuses the same Home.
            using (var phone = Supervisor(server))
            {
                home = phone.Home;
                Help(phone, "Tipos de alarme");
                phone.Do("menu", "menu:");
                phone.Tap("Resumo", "=== Resumo (Achievement)");
                Help(phone, "Estados das tarefas");
            }
            using var pending = new Phone(server.Url, "PendingOrders", home);
            pending.WaitFor("=== Tarefas pendentes (PendingOrders)");
            Help(pending, "Tipos de tarefa");
        }

        static void Help(Phone phone, string text)
        {
            // The question icon must open a popup holding the text, and info_exit must close it.
            phone.Tap("toolbar_question", "popup:", text);
            phone.Tap("info_exit", "---");
            Assert.DoesNotContain("popup:", phone.Screen);
        }

        [Fact]
        public void AlarmListKeepsRowsWithItsTwoDateFormatsAndColoursThemByProcessed()
        {
            // Null constructor arguments are enough here, because only InsertAlarmLocation and
            // GetDisplayListAlarms are called.
            var model = new AlarmsModel(null, null, null);
            var insert = typeof(AlarmsModel).GetMethod("InsertAlarmLocation", BindingFlags.NonPublic | BindingFlags.Instance);
            var rows = new List<AlarmsLocal>();
            // Five date strings go in, but only "10/12/2026 09:30" and "10/12/2026 09:30:15.250"
            // give rows. The dashed forms and the plain-seconds form are expected to be dropped.
            foreach (var (date, processed) in new[] { ("10/12/2026 09:30", true), ("10/12/2026 09:30:15.250", false), ("2026-12-10 09:30", false), ("10-12-2026 09:30", false), ("10/12/2026 09:30:15", false) })
            {
                insert.Invoke(model, new object[] { rows, new AlarmsDetails
                {
                    location_id = 1001, module_id = "M1001", date_time = date, processed = processed, live = !processed,
                    alarms = new[] { new AlarmsTypes { type_id = 0x18, type = "THRESHOLD_LIMIT_DETECTED" } }
                } });
            }
            // Dates are read day first, so 10/12 is 10 December; the fractional .250 becomes 250
            // milliseconds.
            Assert.Equal(new[] { new DateTime(2026, 12, 10, 9, 30, 0), new DateTime(2026, 12, 10, 9, 30, 15, 250) }, rows.ConvertAll(r => r.Date));
            var display = model.GetDisplayListAlarms(rows);
            // The processed alarm shows green and the unprocessed one red. Both show the threshold
            // image of their type.
            Assert.Equal(new[] { "GREEN", "RED" }, display.ConvertAll(d => d.AlarmColor));
            Assert.Equal(new[] { "alarm_limits", "alarm_limits" }, display.ConvertAll(d => d.AlarmImage));
            // An alarm with no notes displays "..." in their place.
            Assert.Equal("...", display[1].Notes);
        }
    }
}
