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
            phone.Tap("Registar", "toast: Indique o código de registo", "=== RegisterApp");
            phone.Type("Código de registo", "RlJaESJHEVpmd4hM3v7E");
            phone.Tap("Registar", "toast: Código de registo inválido", "=== RegisterApp");
            phone.Type("Código de registo", Codes.Entity101);
            phone.Tap("Registar", "=== Login", "powered by");
        }

        [Fact]
        public void EnrolByScanningTheQrCode()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.WaitFor("Registar");
            phone.Tap("qrcode", "scanner");
            phone.Do("scan " + Codes.Entity101, "=== RegisterApp", Codes.Entity101);
            phone.Tap("Registar", "=== Login");
        }

        [Fact]
        public void LoginErrorsThenLoginOpensNewInstallInTheMenuPage()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("tech1", "wrong", "dialog: Erro | Utilizador ou palavra-passe inválidos");
            phone.Do("answer Continuar", "=== Login");
            phone.Type("Utilizador", "other");
            phone.Type("Palavra-passe", "other1");
            phone.Tap("Login", "dialog: Erro");
            phone.Do("answer Continuar", "=== Login");
            phone.Type("Utilizador", "tech1");
            phone.Type("Palavra-passe", "tech1pw");
            phone.Tap("Login", "(NewInstall) ===");
            phone.Do("menu", "menu:", "Nova tarefa", "Resumo", "Sair");
        }

        [Fact]
        public void LoginWithoutServerShowsTheCommunicationsError()
        {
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
            var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            phone.Tap("refresh_", "toast: Sincronização concluída", "refresh_ok");
            server.Dispose();
            phone.Tap("refresh_", "toast: A sincronização falhou", "refresh_error");
        }
    }
}
