/*
 * Drives the side menu as tech1 against a local Server: the technician's menu has no Configuração
 * or Alarmes buttons, and Resumo, Nova tarefa and the privacy policy each open their page. Sair
 * asks first and keeps the session on Não. On Sim it goes to Login, and a fresh Phone on the same
 * Home starts at Login too.
 */
using Xunit;

namespace FreezerReader.Tests
{
    // J4 the side menu (a technician's entries, log out, policy).
    public class MenuTests
    {
        [Fact]
        public void TechnicianMenuOpensOrderPagesThePolicyAndExitClearsTheSession()
        {
            using var server = new Server();
            using var phone = new Phone(server.Url);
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
            // Não keeps the session, so the app stays on the NewInstall page it was on.
            phone.Do("answer Não", "(NewInstall) ===");
            phone.Do("menu", "menu:");
            phone.Tap("button: Sair", "dialog: Atenção");
            phone.Do("answer Sim", "=== Login ===", "Utilizador");
            // The first phone is disposed before a second Phone is started on its Home, so the
            // restart reads the state the logout left behind.
            phone.Dispose();
            // the session is gone: a restart shows Login, not the menu page
            using var again = new Phone(server.Url, null, phone.Home);
            again.WaitFor("=== Login ===", "Palavra-passe");
        }
    }
}
