using Xunit;

namespace FreezerReader.Tests
{
    // J4 the side menu (entries by profile and masks, log out, policy) and the pages a start with --page opens.
    public class MenuTests
    {
        [Fact]
        public void TechnicianMenuOpensOrderPagesThePolicyAndExitClearsTheSession()
        {
            using var server = new Server();
            var phone = new Phone(server.Url);
            phone.Login("tech1", "tech1pw", "(NewInstall) ===");
            var menu = phone.Do("menu", "menu:", "Technician", "Tiago Tecnico", "button: Nova tarefa", "button: Resumo", "button: Sair");
            Assert.DoesNotContain("button: Configuração", menu);
            Assert.DoesNotContain("button: Alarmes", menu);
            phone.Tap("button: Resumo", "(Achievement) ===", "list: 5 rows", "1003");
            phone.Do("menu", "menu:");
            phone.Tap("button: Nova tarefa", "(NewInstall) ===", "entry (Local)");
            phone.Do("menu", "menu:");
            phone.Tap("Política de privacidade", "opened: http://policy.example/politica-de-privacidade.htm", "menu:");
            phone.Tap("button: Sair", "dialog: Atenção | Terminar a sessão e apagar os dados locais?");
            phone.Do("answer Não", "(NewInstall) ===");
            phone.Do("menu", "menu:");
            phone.Tap("button: Sair", "dialog: Atenção");
            phone.Do("answer Sim", "=== Login ===", "Utilizador");
            phone.Dispose();
            // the session is gone: a restart shows Login, not the menu page
            using var again = new Phone(server.Url, null, phone.Home);
            again.WaitFor("=== Login ===", "Palavra-passe");
        }

        [Fact]
        public void SupervisorMenuAddsConfigurationAndAlarms()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
            phone.Login("super", "super123", "(NewInstall) ===");
            phone.Do("menu", "menu:", "Sofia Supervisor", "button: Nova tarefa", "button: Resumo", "button: Configuração", "button: Alarmes", "button: Sair");
            phone.Tap("button: Configuração", "(ConfigStart) ===", "entry (Local)", "blue_search");
            phone.Do("menu", "menu:");
            phone.Tap("button: Alarmes", "(Alarms) ===", "list: 4 rows", "THRESHOLD_LIMIT_DETECTED");
        }

        [Fact]
        public void StartingWithAPageAfterLoginOpensIt()
        {
            using var server = new Server();
            string home = Phone.LoggedIn(server.Url, "super", "super123");
            foreach (var (page, texts) in new[] {
                ("PendingOrders", new[] { "(PendingOrders) ===", "Rua Augusta" }),
                ("Supervisor", new[] { "(Supervisor) ===", "Tiago Tecnico", "Teresa Tecnica" }),
                ("Alarms", new[] { "(Alarms) ===", "POWER_FAIL_DETECTED" }) })
            {
                using var phone = new Phone(server.Url, page, home);
                phone.WaitFor(texts);
            }
        }
    }
}
