using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace FreezerReader.Tests
{
    // Starts the built programs (server stand-in, device) as child processes, as a user would.
    public static class Programs
    {
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The tested programs must be built in the same configuration as the tests, because Dll
        /// looks in that configuration's folder.
        /// </summary>
        static readonly string Config = AppContext.BaseDirectory.Contains($"{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}") ? "Release" : "Debug";

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Walks up from the test output directory to the one holding the solution file, and
            // throws if there is none.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "FreezerReader.sln")))
                dir = dir.Parent;
            return dir?.FullName ?? throw new InvalidOperationException("FreezerReader.sln not found");
        }

        /// <summary>
        /// Expects the net10.0 build output of the project under stubs.
        /// </summary>
        public static string Dll(string project, string name) =>
            Path.Combine(Root, "stubs", project, "bin", Config, "net10.0", name + ".dll");

        public static int FreePort()
        {
            // Port 0 lets the operating system pick a free port. The listener is stopped so the
            // caller can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string NewHome()
        {
            // Each call gives a new directory, so every phone gets its own storage.
            var home = Path.Combine(Path.GetTempPath(), "freezer-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }
    }

    // A child process whose output is collected; lines are written to its standard input.
    public class ChildProcess : IDisposable
    {
        readonly Process process;
        readonly StringBuilder output = new StringBuilder();
        int mark;

        public ChildProcess(string dll, string args, string workDir, params (string, string)[] env)
        {
            // The dll path is quoted so that paths with spaces reach dotnet as one argument.
            var info = new ProcessStartInfo("dotnet", $"\"{dll}\" {args}")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = workDir,
            };
            foreach (var (key, value) in env)
                info.Environment[key] = value;
            process = Process.Start(info);
            // These handlers run on other threads, so every access to output takes its lock. Null
            // data marks the end of the stream.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine("stderr: " + e.Data); };
            // Both streams are read from the start, so a child that prints a lot never blocks on a
            // full pipe.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        public string Output { get { lock (output) return output.ToString(); } }

        // Everything printed since the last Send.
        public string Recent { get { lock (output) return output.ToString(mark, output.Length - mark); } }

        public void Send(string line)
        {
            // The mark is set before the line is written, so that all output answering this line
            // falls after it.
            lock (output) mark = output.Length;
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
        }

        // Waits until the output printed since the last Send contains every text; returns that output.
        public string WaitFor(params string[] texts) => WaitFor(TimeSpan.FromSeconds(30), texts);

        public string WaitFor(TimeSpan timeout, params string[] texts)
        {
            var end = DateTime.UtcNow + timeout;
            // Polls every 50 ms. If the process exits, it stops early instead of waiting out the
            // timeout.
            while (DateTime.UtcNow < end)
            {
                var recent = Recent;
                if (Array.TrueForAll(texts, t => recent.Contains(t)))
                    return recent;
                if (process.HasExited)
                    break;
                Thread.Sleep(50);
            }
            // The message includes the output since the last Send and the whole log.
            throw new TimeoutException($"waited for [{string.Join("], [", texts)}]; output since the last command:\n{Recent}\n--- whole output ---\n{Output}");
        }

        // Runs the steps; the process is ended when one fails.
        public T Then<T>(Action<T> steps) where T : ChildProcess
        {
            try
            {
                // The cast throws if T is not this object's type, and the process is then ended as
                // well.
                steps((T)this);
                return (T)this;
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            try
            {
                if (!process.HasExited)
                {
                    // true ends the whole process tree started by dotnet. The wait is bounded to 5
                    // seconds.
                    process.Kill(true);
                    process.WaitForExit(5000);
                }
            }
            catch (InvalidOperationException)
            {
            }
            process.Dispose();
        }
    }

    public static class Codes
    {
        public const string Entity101 = "RlJaESJHEVpmd4hM3v7D";
        public const string Entity202 = "RlJaITL4IVp2h5hwWn1+";
    }

    // The backend stand-in on a free loopback port.
    public class Server : IDisposable
    {
        public readonly string Url;
        readonly ChildProcess child;

        public Server(params (string, string)[] env)
        {
            Url = $"http://127.0.0.1:{Programs.FreePort()}";
            var dll = Programs.Dll("FreezerServer", "FreezerServer");
            child = new ChildProcess(dll, $"--urls {Url}", Path.GetDirectoryName(dll), env);
            // If the server never prints "Now listening", the constructor throws and the child is
            // killed, since Dispose will not be called on a half-built Server.
            child.Then<ChildProcess>(c => c.WaitFor("Now listening"));
        }

        // A call to the server as the user makes it (RestRequests' routes).
        public JsonElement Api(string path, string body, string user, string password)
        {
            using var http = new HttpClient();
            // Logs in again on every call, always with entity 101; the token is sent in a "token"
            // header.
            var login = http.PostAsync(Url + "/api/UsersLogin", new StringContent($"{{\"username\":\"{user}\",\"password\":\"{password}\",\"entity_id\":\"101\"}}")).Result;
            // A null body makes a GET, and any other body a POST.
            var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, Url + "/api/" + path) { Content = body == null ? null : new StringContent(body) };
            request.Headers.Add("token", JsonDocument.Parse(login.Content.ReadAsStringAsync().Result).RootElement.GetProperty("token").GetString());
            return JsonDocument.Parse(http.Send(request).Content.ReadAsStringAsync().Result).RootElement;
        }

        public void Dispose() => child.Dispose();
    }

    // The phone: the device stand-in running the app, with its own storage.
    public class Phone : ChildProcess
    {
        public readonly string Home;

        public Phone(string server, string page = null, string home = null)
            : base(Programs.Dll("Device", "Device"), Args(home ??= Programs.NewHome(), server, page), home)
        {
            Home = home;
        }

        static string Args(string home, string server, string page) =>
            $"--home \"{home}\" --server {server}" + (page != null ? $" --page {page}" : "");

        // The last screen printed.
        public string Screen
        {
            get
            {
                var all = Output;
                // Searches the whole output, not only since the last Send. It is empty before the
                // first screen header.
                int start = all.LastIndexOf("=== ");
                return start < 0 ? "" : all.Substring(start);
            }
        }

        // The number of the element of the last screen whose line contains the text.
        public string Number(string text)
        {
            foreach (var line in Screen.Split('\n'))
            {
                // Element lines start with "[n]". The first line that contains the text wins.
                if (line.StartsWith("[") && line.Contains(text))
                    return line.Substring(1, line.IndexOf(']') - 1);
            }
            throw new InvalidOperationException($"no element with '{text}' on the screen:\n{Screen}");
        }

        // Taps the element showing the text, or types into the entry showing it.
        public string Tap(string text, params string[] texts) => Do("tap " + Number(text), texts);

        /// <summary>
        /// Waits only for "---".
        /// </summary>
        public string Type(string field, string value) => Do($"type {Number(field)} {value}", "---");

        // The storage of a phone enrolled to entity 101 where the user logged in (the phone is closed).
        public static string LoggedIn(string server, string user, string password)
        {
            // Disposing ends the phone process; its storage stays behind for a later Phone.
            using var phone = LoggedInPhone(server, user, password);
            return phone.Home;
        }

        // A phone enrolled to entity 101 where the user logged in, on the NewInstall page.
        public static Phone LoggedInPhone(string server, string user, string password) =>
            new Phone(server).Then<Phone>(p => p.Login(user, password, "(NewInstall) ==="));

        // Enrols the phone to entity 101 and logs in.
        public string Login(string user, string password, params string[] texts)
        {
            // A phone on new storage starts on the enrolment page, so Login only fits storage that
            // is not yet enrolled.
            WaitFor("Registar");
            Type("Código de registo", Codes.Entity101);
            Tap("Registar", "=== Login");
            Type("Utilizador", user);
            Type("Palavra-passe", password);
            return Tap("Login", texts);
        }

        // Types a command and waits for the texts to appear.
        public string Do(string command, params string[] texts)
        {
            Send(command);
            return WaitFor(texts);
        }
    }
}
