/*
 * Checks enrolment, login, enrolment reset and sync by driving a device process against a server
 * process that each test starts. Each test builds a Server on a free loopback port and a Phone
 * pointed at its Url. It then chains Tap, Type and Do; each sends one command and waits up to 30
 * seconds until the output printed since that command holds every expected text, or throws a
 * TimeoutException. The last test skips the processes and calls the data layer directly on a new
 * SQLite file. The using declarations end the child processes when a test returns or throws.
 */
using System;
using System.IO;
using System.Linq;
using SQLite;
using Xunit;

namespace FreezerReader.Tests
{
    // J1 enrol, J2 log in, J3 reset the enrolment, J19 sync: through the device and the server.
    public class AccessTests
    {
        [Fact]
        public void EnrolRefusesEmptyAndBadCodesAndAcceptsAValidOne()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.WaitFor("=== RegisterApp", "Registar");
            // The code field is still empty here, so Registar must give the missing-code toast and
            // the page must stay on RegisterApp.
            phone.Tap("Registar", "toast: Indique o código de registo", "=== RegisterApp");
            // The server is expected to refuse this code: the next tap waits for the invalid-code
            // toast.
            phone.Type("Código de registo", "RlJaESJHEVpmd4hM3v7E");
            phone.Tap("Registar", "toast: Código de registo inválido", "=== RegisterApp");
            phone.Type("Código de registo", Codes.Entity101);
            // Both texts must appear, because the reset test later taps "powered by" on this Login
            // page.
            phone.Tap("Registar", "=== Login", "powered by");
        }

        [Fact]
        public void EnrolByScanningTheQrCode()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.WaitFor("Registar");
            phone.Tap("qrcode", "scanner");
            // The scanned code must come back to the RegisterApp page and be shown in the field
            // before Registar is tapped.
            phone.Do("scan " + Codes.Entity101, "=== RegisterApp", Codes.Entity101);
            phone.Tap("Registar", "=== Login");
        }

        [Fact]
        public void LoginErrorsThenLoginOpensNewInstallInTheMenuPage()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            // Login first enrols the phone with Codes.Entity101, so only the error dialog of the
            // wrong password is awaited.
            phone.Login("tech1", "wrong", "dialog: Erro | Utilizador ou palavra-passe inválidos");
            // The dialog blocks the page until it is answered, and "Continuar" brings the Login
            // page back for the next try.
            phone.Do("answer Continuar", "=== Login");
            phone.Type("Utilizador", "other");
            phone.Type("Palavra-passe", "other1");
            phone.Tap("Login", "dialog: Erro");
            phone.Do("answer Continuar", "=== Login");
            phone.Type("Utilizador", "tech1");
            phone.Type("Palavra-passe", "tech1pw");
            phone.Tap("Login", "(NewInstall) ===");
            phone.Do("menu", "menu:", "Nova tarefa", "Resumo", "Sair");

            // the first sync stored tech1's orders (5001 to 5005) and the models catalogue
            using var db = new SQLiteConnection(Path.Combine(phone.Home, "Documents", "FreezerReadersDb.db3"), SQLiteOpenFlags.ReadOnly);
            // The phone's storage sits under its Home folder. The read-only connection reads the
            // rows that the login's sync wrote there.
            Assert.Equal(new[] { 5001, 5002, 5003, 5004, 5005 }, db.QueryScalars<int>("select OrderId from OrdersConfig order by OrderId").ToArray());
            Assert.True(db.ExecuteScalar<int>("select count(*) from DevicesModels") > 0);
        }

        [Fact]
        public void LoginWithoutServerShowsTheCommunicationsError()
        {
            // FreePort releases the port right after binding it, so nothing listens there and
            // login ends in the no-connection dialog.
            using var phone = new Phone($"http://127.0.0.1:{Programs.FreePort()}");
            phone.Login("tech1", "tech1pw", "dialog: Erro | Sem ligação ao servidor");
        }

        [Fact]
        public void DoubleTapOnPoweredByResetsTheEnrolment()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.WaitFor("Registar");
            phone.Type("Código de registo", Codes.Entity101);
            phone.Tap("Registar", "=== Login");
            phone.Tap("powered by", "dialog:");
            phone.Do("answer Sim", "=== RegisterApp");
        }

        [Fact]
        public void RefreshShowsTheSyncResultAndTheFailureWithoutServer()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            phone.Tap("refresh_", "toast: Sincronização concluída", "refresh_ok");
            // The server process is killed in the middle of the test, so the same refresh button
            // must now report a failure and turn to refresh_error.
            server.Dispose();
            phone.Tap("refresh_", "toast: A sincronização falhou", "refresh_error");
        }
    
        [Fact]
        public void SyncLogsInAgainWhenTheTokenExpired()
        {
            // Tokens live 2 seconds. Each 3-second sleep below outlasts one, so each refresh needs
            // a new token from the stored credentials.
            using var server = new Server(("FREEZER_TOKEN_SECONDS", "2"));
            using var phone = new Phone(server.Url);
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            // the password is kept in the secure storage only: no file of the phone holds it as typed
            Assert.DoesNotContain(Directory.GetFiles(phone.Home, "*", SearchOption.AllDirectories), file => File.ReadAllText(file).Contains("tech1pw"));
            System.Threading.Thread.Sleep(3000);
            phone.Tap("refresh_", "toast: Sincronização concluída", "refresh_ok");
            // and again after a restart
            phone.Dispose();
            System.Threading.Thread.Sleep(3000);
            // Reusing phone.Home keeps the storage. The new process opens straight on NewInstall,
            // so the refresh can only succeed with the credentials it kept.
            using var again = new Phone(server.Url, null, phone.Home);
            again.WaitFor("(NewInstall) ===");
            again.Tap("refresh_", "toast: Sincronização concluída", "refresh_ok");
        }

        [Fact]
        public void TheServersOrdersAreStoredEvenWhenOneHasAReadingDateOfAnotherFormat()
        {
            // NewHome gives an empty temporary folder, so each run writes to a new database file.
            var database = new SQLiteConnection(Path.Combine(Programs.NewHome(), "orders.db3"));
            // The static LocalDatabase property is set through reflection, with a null target, so
            // DataAccess works on this connection.
            typeof(App).GetProperty("LocalDatabase").SetValue(null, database);
            var dataAccess = new DataAccess();
            dataAccess.Database_Init();
            // Each order carries one sensor, and the reading date under test is that sensor's
            // cr_date.
            Func<int, string, DataTypes.OrdersInfo> order = (id, date) => new DataTypes.OrdersInfo
            {
                OrderId = id, TypeId = 2, StatusId = 1,
                Local = new DataTypes.LocationsDevice { LocationId = id, Config = new DataTypes.SensorsConfig { sensors = new[] { new DataTypes.SensorsInfo { sensor_id = 32, model_id = 200, cr_date = date } } } }
            };
            dataAccess.Orders_Create(new DataTypes.OrdersListResponse { Orders = new[] { order(1, "2026-12-10 09:30"), order(2, "10/12/2026 09:30:15") } });
            // Both orders are kept. "2026-12-10 09:30" leaves ReadingDate null, and "10/12/2026
            // 09:30:15" is stored as "2026/12/10 09:30:15". Sorting by OrderId fixes which value
            // is compared with which.
            Assert.Equal(new[] { null, "2026/12/10 09:30:15" }, dataAccess.Orders_GetAll().OrderBy(o => o.OrderId).Select(o => o.ReadingDate).ToArray());
        }
    }
}
