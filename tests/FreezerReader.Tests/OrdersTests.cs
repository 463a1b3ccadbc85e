/*
 * Runs the order pages of the app through a Phone logged in as tech1 against a Server stub, and
 * checks both the printed screen and what the server's API holds afterwards. Small helpers reach
 * the pages: the menu's Resumo leads to an order's details, and the NewInstall page leads to a new
 * order. One helper reads the element printed after a label, and another long-presses a row to
 * pick an action. Several tests query the API directly with the same credentials, and one opens
 * the app's SQLite file read-only. Each test builds its own Server.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace FreezerReader.Tests
{
    // J5 new order, J6 pending orders, J7 summary, J8 execute an order, J9 photos, J10 last reading, J11 barcode.
    public class OrdersTests
    {
        // where the app writes the server's photos (OrdersModel)
        const string PhotosDir = "/storage/emulated/0/Android/data/com.galnerel.FreezerReader/files/Pictures/Photos";

        /// <summary>
        /// Every test uses the tech1 account; the counts and rows asserted below are that
        /// technician's orders.
        /// </summary>
        static Phone Tech1(Server server) => Phone.LoggedInPhone(server.Url, "tech1", "tech1pw");

        // Summary (Achievement) → the order of the location
        static Phone OpenOrder(Server server, string location, params string[] texts)
        {
            // The path is menu, then Resumo, then the summary row whose cell is the location.
            return Tech1(server).Then<Phone>(phone =>
            {
                phone.Do("menu", "menu:");
                phone.Tap("button: Resumo", "(Achievement) ===", "rows");
                // The caller's texts are extended with the details title and blue_save, so every
                // OpenOrder waits until the details page can be saved.
                phone.Tap($"| {location} |", texts.Append("(OrderDetails) ===").Append("blue_save").ToArray());
            });
        }

        /// <summary>
        /// Starts from the NewInstall page: the type button, then the Local entry, then next. It
        /// returns Tap's result so the caller can inspect the page that follows.
        /// </summary>
        static string NewOrder(Phone phone, string type, string location, params string[] texts)
        {
            phone.Tap(type, "---");
            phone.Type("entry (Local)", location);
            return phone.Tap("blue_next", texts);
        }

        // the element printed after the one showing the text
        static string After(Phone phone, string text)
        {
            var lines = phone.Screen.Split('\n').ToList();
            return lines[lines.FindIndex(l => l.Contains(text)) + 1].Split("] ").Last().Trim();
        }

        static void Hold(Phone phone, string row, string action, params string[] texts)
        {
            // The row's element number is used twice: to long-press it, then to tap "{number}.0"
            // once the action text shows.
            string number = phone.Number(row);
            phone.Do("hold " + number, action);
            phone.Do($"tap {number}.0", texts);
        }

        /// <summary>
        /// Queries the server as tech1, with no body unless one is given.
        /// </summary>
        static JsonElement Api(Server server, string path, string body = null) => server.Api(path, body, "tech1", "tech1pw");

        /// <summary>
        /// OrdersList/0 returns the orders under "Orders"; tests find them by OrderId or by
        /// Local.LocationId.
        /// </summary>
        static JsonElement[] Orders(Server server) => Api(server, "OrdersList/0").GetProperty("Orders").EnumerateArray().ToArray();

        [Fact]
        public void NewOrderOpensDetailsForAKnownLocationAndRefusesAReadOfAnUnknownOne()
        {
            using var server = new Server();
            using var phone = Tech1(server);
            // 9999 is unknown to the server: a toast, and the page stays on NewInstall.
            NewOrder(phone, "button_counter", "9999", "toast: Local inválido", "(NewInstall) ===");
            // 1004 is known, so its details show its address, the Instalação type and the
            // technician.
            NewOrder(phone, "button_installer", "1004", "(OrderDetails) ===", "label: 1004", "Rua das Flores, 45", "label: Instalação", "Tiago Tecnico", "blue_save");
        }

        [Fact]
        public void NewOrderIsRefusedWhileAnotherIsOpenAtTheLocation()
        {
            using var server = new Server();
            // the backend has a completed repair at 1001, newer than the read 5002 still being verified there
            Api(server, "OrdersConfig", "{\"OrdersCount\":1,\"Orders\":[{\"OrderId\":-1,\"TypeId\":3,\"StatusId\":4,\"Local\":{\"LocationId\":1001,\"ModuleId\":\"M1001\"}}]}");
            using var phone = Tech1(server);
            // A support order at 1002 is refused because an order is pending there.
            NewOrder(phone, "button_support", "1002", "toast: Já existe uma tarefa pendente para o local", "(NewInstall) ===");
            // A counter order at 1001 is refused because an order of that type is in progress
            // there.
            NewOrder(phone, "button_counter", "1001", "toast: Já existe uma tarefa deste tipo em curso para o local", "(NewInstall) ===");
        }

        [Fact]
        public void NewInstallOfAnUnknownLocationTakesTheAddressOfTheGpsFix()
        {
            using var server = new Server();
            // This phone is not logged in yet, so the GPS fix can be sent on the first start.
            using var phone = new Phone(server.Url);
            // the fix comes on the first start, while the location permission is still being asked
            phone.Do("gps 38.7107 -9.1366", "=== RegisterApp");
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            // 1100 is not a known location, so the address comes from the fix sent before login.
            NewOrder(phone, "button_installer", "1100", "(OrderDetails) ===", "label: 1100", "Rua Augusta, 12 / 1100-053");
        }

        [Fact]
        public void ARefusedNewOrderStaysToBeSentAndARefusedPhotoIsKeptUnderTheServersOrderId()
        {
            using var server = new Server();
            using var phone = Tech1(server);
            // A zero-byte jpg is used as the photo the server refuses.
            var empty = Path.Combine(phone.Home, "empty.jpg");
            File.WriteAllBytes(empty, new byte[0]);
            // 1101 and 1102 suspended for the sync, 1100 saved at once: the server refuses the empty photos and the module of 1002 at 1102
            foreach (var (location, module, suspended) in new[] { ("1101", "M2101", true), ("1102", "M1002", true), ("1100", "M2100", false) })
            {
                phone.Do("menu", "menu:");
                phone.Tap("button: Nova tarefa", "(NewInstall) ===");
                NewOrder(phone, "button_installer", location, "(OrderDetails) ===", "blue_save");
                phone.Type("entry (Módulo)", module);
                // M1002 gets no photo, so the failure at 1102 comes from the module alone.
                if (module != "M1002")
                {
                    phone.Tap("photo_flash", "---");
                    phone.Do("photo " + empty, "---");
                }
                if (suspended)
                    phone.Do("toggle " + phone.Number("switch:"), "switch: on");
                phone.Tap("blue_save", "toast: Tarefa guardada", suspended ? "(Achievement) ===" : "(OrderDetails) ===");
            }
            // The refresh sends the suspended orders, and the refusals make the sync fail.
            phone.Tap("refresh_", "toast: A sincronização falhou");
            using var db = new SQLite.SQLiteConnection(Path.Combine(phone.Home, "Documents", "FreezerReadersDb.db3"), SQLite.SQLiteOpenFlags.ReadOnly);
            // 1100 and 1101 received a positive server OrderId, yet their photos stay unsaved.
            // 1102 has no photo and no server id, so it is absent here.
            Assert.Equal(new[] { 1100L, 1101L }, db.QueryScalars<long>("select o.LocationId from Photos p join OrdersConfig o on o.OrderId = p.OrderId where o.OrderId > 0 and p.Saved = 0 order by 1").ToArray());
            // 1102's order keeps a negative local id and stays flagged Changed, so it is still to
            // be sent.
            Assert.True(db.ExecuteScalar<bool>("select Changed from OrdersConfig where LocationId = 1102 and OrderId < 0"));
        }

        [Fact]
        public void PendingOrdersListsTheServersOpenOrdersSortedAndARowOpensIt()
        {
            using var server = new Server();
            // The phone opens straight on PendingOrders with a home that is already logged in.
            using var phone = new Phone(server.Url, "PendingOrders", Phone.LoggedIn(server.Url, "tech1", "tech1pw"));
            // status 1 or 3: 5002 at 1001, 5001 at 1005, 5005 at 1006
            phone.WaitFor("(PendingOrders) ===", "list: 3 rows", "| 1001 | Rua Augusta", "| 1005 | Rua do Ouro", "| 1006 | Avenida dos Aliados");
            // Order checks compare where each text first appears on the screen.
            Func<string, int> at = text => phone.Screen.IndexOf(text);
            // The first tap on Morada sorts addresses ascending and the second descending.
            phone.Tap("label (tap): Morada", "list: 3 rows");
            Assert.True(at("Avenida dos Aliados") < at("Rua Augusta") && at("Rua Augusta") < at("Rua do Ouro"));
            phone.Tap("label (tap): Morada", "list: 3 rows");
            Assert.True(at("Rua do Ouro") < at("Rua Augusta") && at("Rua Augusta") < at("Avenida dos Aliados"));
            phone.Tap("label (tap): Tipo", "list: 3 rows");
            // Sorting by Tipo puts the installer order before the counter one.
            Assert.True(at("order_installer") < at("order_counter"));
            // The 1001 row opens its Read order with module M1001.
            phone.Tap("| 1001 |", "(OrderDetails) ===", "label: 1001", "label: Leitura", "M1001");
        }

        [Fact]
        public void SummaryShowsProgressDeletesAVerifyingOrderAndRefusesACompletedOne()
        {
            using var server = new Server();
            using var phone = Tech1(server);
            phone.Do("menu", "menu:");
            // tech1: 5 orders, 5004 completed
            phone.Tap("button: Resumo", "(Achievement) ===", "list: 5 rows", "label: 20 %");
            // each reading in degrees (5002 at 1001: -18.5 °C); Sensor sorts by it, both ways
            Assert.Contains(phone.Screen.Split('\n'), l => l.Contains("| 1001 |") && l.Contains("| 18 (#FF336699) | .5 (#FF336699) | - (#FF336699) |"));
            // The location is the third " | " part of each row line.
            Func<string> locations = () => string.Join(",", phone.Screen.Split('\n').Where(l => l.Contains("] row: ")).Select(l => l.Split(" | ")[2]));
            phone.Tap("label (tap): Sensor", "list: 5 rows");
            // The first tap on Sensor sorts one way and the second the other, so the two lists are
            // reverses of each other.
            Assert.Equal("1005,1003,1001,1002,1006", locations());
            phone.Tap("label (tap): Sensor", "list: 5 rows");
            Assert.Equal("1006,1002,1001,1003,1005", locations());
            // 1003 holds a completed order, so deleting it is refused.
            Hold(phone, "| 1003 |", "action: Apagar", "toast: Não é possível apagar uma tarefa concluída");
            // Deleting 1001 leaves four rows, and one completed out of four gives 25 %.
            Hold(phone, "| 1001 |", "action: Apagar", "list: 4 rows", "label: 25 %");
            Assert.DoesNotContain("| 1001 |", phone.Screen);
            // The server lost 5002 but still has the completed 5004.
            Assert.DoesNotContain(Orders(server), o => o.GetProperty("OrderId").GetInt32() == 5002);
            Assert.Contains(Orders(server), o => o.GetProperty("OrderId").GetInt32() == 5004);
        }

        [Fact]
        public void SavedNewOrderReachesTheServerWithStatusNotesModuleAndPhoto()
        {
            using var server = new Server();
            using var phone = Tech1(server);
            NewOrder(phone, "button_installer", "1004", "(OrderDetails) ===", "blue_save");
            phone.Type("entry (Módulo)", "M2004");
            phone.Tap("blue_notes", "editor:");
            phone.Type("editor:", "Instalado no balcao");
            phone.Tap("blue_exit", "---");
            phone.Tap("photo_flash", "---");
            phone.Do("photo", "---");
            // The single photo taken is counted on the details page.
            Assert.Equal("label: 1", After(phone, "label: Fotografias"));
            phone.Tap("blue_save", "toast: Tarefa guardada", "(Achievement) ===");
            var order = Orders(server).Single(o => o.GetProperty("Local").GetProperty("LocationId").GetInt64() == 1004);
            // The saved install reaches the server as TypeId 1 and StatusId 2, with the typed
            // module and notes.
            Assert.Equal((1, 2, "M2004", "Instalado no balcao"), (order.GetProperty("TypeId").GetInt32(), order.GetProperty("StatusId").GetInt32(),
                order.GetProperty("Local").GetProperty("ModuleId").GetString(), order.GetProperty("Notes").GetString()));
            // The uploaded photo has one name, starting with IMG_.
            Assert.StartsWith("IMG_", order.GetProperty("Photos").EnumerateArray().Single().GetString());
            // the next new order starts without the photos of the saved one
            phone.Do("menu", "menu:");
            phone.Tap("button: Nova tarefa", "(NewInstall) ===");
            NewOrder(phone, "button_installer", "1010", "(OrderDetails) ===", "label: 1010", "blue_save");
            // The new order's photo count is back to zero.
            Assert.Equal("label: 0", After(phone, "label: Fotografias"));
        }

        [Fact]
        public void RepairWithoutDeviceChangeIsRefusedBackAsksAndASuspendedOrderIsKeptOnThePhone()
        {
            using var server = new Server();
            // The Repair at 1002 opens with its module M1002.
            using var phone = OpenOrder(server, "1002", "label: Reparação", "entry (Módulo): M1002");
            // after the map the order's notes are still unchanged: back asks nothing
            phone.Tap("blue_map", "=== GoogleMaps");
            phone.Tap("toolbar_back", "(OrderDetails) ===");
            // With nothing changed, back returns straight to Achievement.
            phone.Do("back", "(Achievement) ===");
            phone.Tap("| 1002 |", "(OrderDetails) ===", "blue_save");
            phone.Tap("blue_notes", "editor:");
            phone.Type("editor:", "Porta trocada");
            phone.Tap("blue_exit", "---");
            // Notes alone are not a change of device: saving is refused and the page stays.
            phone.Tap("blue_save", "toast: Não foi feita nenhuma alteração ao equipamento", "(OrderDetails) ===");
            // Since the notes changed, back now asks before dropping them.
            phone.Do("back", "dialog: Atenção | Cancelar as alterações?");
            phone.Do("answer Não", "(OrderDetails) ===");
            // without the server: suspended, it is saved on the phone only
            server.Dispose();
            phone.Do("toggle " + phone.Number("switch:"), "switch: on");
            // A new module makes this a change of device, so saving asks for a forced read.
            phone.Type("entry (Módulo)", "M9003");
            phone.Tap("blue_save", "dialog: Atenção | Será feita uma leitura forçada do módulo");
            // It is saved only on the phone, and its row shows state_suspended with the new
            // module.
            phone.Do("answer Continuar", "toast: Tarefa guardada no telemóvel", "(Achievement) ===", "state_suspended | 1002 | Tiago Tecnico | M9003");
        }

        [Fact]
        public void PhotosAreDownloadedInBlocksTakenAtMostThreeShownDeletedAndUploaded()
        {
            // Deletes order 5002's two server photos from the photo folder, both before and after
            // the test, so a file left over from another run can't pass the byte comparison.
            Action clean = () => Array.ForEach(new[] { "5002_balcao.png", "5002_sensor.png" }, name => { if (File.Exists(Path.Combine(PhotosDir, name))) File.Delete(Path.Combine(PhotosDir, name)); });
            clean();
            try
            {
                using var server = new Server();
                using var phone = OpenOrder(server, "1001", "label: Leitura");
                // blue_search downloads the order's photos and is disabled afterwards.
                phone.Tap("blue_search", "button (disabled): blue_search");
                // The server holds two photos for order 5002.
                Assert.Equal("label: 2", After(phone, "label: Fotografias"));
                using (var seed = JsonDocument.Parse(File.ReadAllText(Path.Combine(Programs.Root, "stubs", "FreezerServer", "seed.json"))))
                    foreach (var photo in seed.RootElement.GetProperty("photos").EnumerateArray().Where(p => p.GetProperty("order_id").GetInt32() == 5002))
                        Assert.Equal(Convert.FromBase64String(photo.GetProperty("data").GetString()), File.ReadAllBytes(Path.Combine(PhotosDir, photo.GetProperty("name").GetString())));
                // Three photos are taken: 2 downloaded + 3 = 5.
                for (int i = 0; i < 3; i++)
                {
                    phone.Tap("photo_flash", "---");
                    phone.Do("photo", "---");
                }
                Assert.Equal("label: 5", After(phone, "label: Fotografias"));
                phone.Tap("photo_flash", "---");
                // A fourth take opens no camera.
                phone.Do("photo", "no camera open");
                phone.Tap("details_installer", "(InstallPhotos) ===", "list: 5 rows");
                phone.Tap("Photos/IMG_", "(ImageFullSize) ===", "order_delete");
                phone.Tap("order_delete", "dialog: Atenção | Apagar a fotografia?");
                // Deleting one photo leaves four in the list and on the details page.
                phone.Do("answer Sim", "(InstallPhotos) ===", "list: 4 rows");
                phone.Tap("toolbar_back", "(OrderDetails) ===", "button: photo_flash");
                Assert.Equal("label: 4", After(phone, "label: Fotografias"));
                phone.Tap("blue_save", "toast: Tarefa guardada", "(Achievement) ===");
                // Saving uploads the order, and the server then counts four photos for 5002.
                Assert.Equal(4, Api(server, "PhotosList/5002").GetProperty("NumPhotos").GetInt32());
            }
            finally
            {
                clean();
            }
        }

        [Fact]
        public void ReadingButtonShowsTheServersLastReadingAndAReadOrderTheDaysChart()
        {
            using var server = new Server();
            using var phone = OpenOrder(server, "1002", "thermomether");
            Func<string> last = () =>
            {
                // Reads 1002's latest reading from the server over dates from 01-01-2017 to
                // tomorrow.
                var reading = Api(server, $"DevicesRead/1002/-/-/-/4/-/32/01-01-2017/{DateTime.UtcNow.AddDays(1):dd-MM-yyyy}/-/-")
                    .GetProperty("devices")[0].GetProperty("sensors")[0].GetProperty("readings")[0];
                // The value is kept in hundredths: -18.5 gives -1850, so the parts are 18, .50 and
                // "-", while 3.07 gives 18… rather 3, .07 and "+".
                long value = (long)Math.Round(reading.GetProperty("local_read").GetDecimal() * 100);
                var date = DateTime.ParseExact(reading.GetProperty("date").GetString(), "dd/MM/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
                return $"{date:yyyy-MM-dd HH:mm:ss}|{Math.Abs(value / 100)}|.{Math.Abs(value % 100):00}|{(value < 0 ? "-" : "+")}";
            };
            // The tap may show the reading from before or after it, so either string is accepted.
            string before = last();
            phone.Tap("thermomether", "---");
            string after = last();
            var shown = phone.Screen.Split('\n').Select(l => l.Split("] ").Last().Trim()).ToList();
            // Each part, date included, must appear as its own label on the screen.
            Assert.Contains(new[] { before, after }, expected => expected.Split('|').All(part => shown.Contains("label: " + part)));
            phone.Do("back", "(Achievement) ===");
            phone.Tap("| 1001 |", "(OrderDetails) ===", "label: Leitura", "=-1");
            // a Read order's module cannot be typed
            phone.Do($"type {phone.Number("entry (Módulo)")} X9", "read-only entry (Módulo): M1001");
            // The chart line has to list more than four comma-separated parts.
            Assert.Contains(phone.Screen.Split('\n'), l => l.Contains("] chart: ") && l.Split(", ").Length > 4);
        }

        [Fact]
        public void ScannedCodeFillsTheMeterFieldOfTheOrder()
        {
            using var server = new Server();
            using var phone = OpenOrder(server, "1002", "entry (Módulo): M1002");
            phone.Tap("barcode", "(ScanBarCode) ===", "scanner: scanning");
            // The scanned code replaces the module in the details entry.
            phone.Do("scan M4242", "(OrderDetails) ===", "entry (Módulo): M4242");
            // on the Repair the scanned module is a change of device: it is saved
            phone.Tap("blue_save", "dialog: Atenção | Será feita uma leitura forçada do módulo");
            phone.Do("answer Continuar", "toast: Tarefa guardada", "(Achievement) ===");
            // Server order 5003 now carries the scanned module.
            Assert.Contains(Orders(server), o => o.GetProperty("OrderId").GetInt32() == 5003 && o.GetProperty("Local").GetProperty("ModuleId").GetString() == "M4242");
        }
    }
}
