// Stand-in for the phone: runs the Android head (MainApplication, then MainActivity) on one UI thread and
// shows its screens as text; the user's commands come from standard input (DESIGN.md, stubs/Device).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Stubs;

namespace FreezerDevice
{
    public static partial class Program
    {
        private static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        private static Thread ui;
        private static int pending, http;
        private static long lastWork = Environment.TickCount64;
        private static volatile bool settling = true;
        private static Activity activity;

        public static void Main(string[] args)
        {
            string page = null, server = "http://127.0.0.1:5080", home = Path.Combine(Path.GetTempPath(), ".freezer-device");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--page") page = args[i + 1];
                else if (args[i] == "--server") server = args[i + 1];
                else if (args[i] == "--home") home = args[i + 1];
            }
            home = Path.GetFullPath(home);
            Directory.CreateDirectory(home);
            Directory.CreateDirectory(Path.Combine(home, "Documents"));   // the app's Personal folder (its database), as Android's always exists
            DeviceHost.Home = home;
            Environment.SetEnvironmentVariable("FREEZER_SERVER", server);
            Environment.SetEnvironmentVariable("HOME", home);
            DeviceHost.Post = Post;
            WatchHttp();
            ui = new Thread(Loop) { IsBackground = true, Name = "ui" };
            ui.Start();
            Post(() =>
            {
                new FreezerReader.Droid.MainApplication(IntPtr.Zero, default(Android.Runtime.JniHandleOwnership)).OnCreate();
                var intent = new Intent(Android.App.Application.Context, typeof(FreezerReader.Droid.MainActivity));
                if (page != null)
                {
                    var bundle = new Bundle();
                    bundle.PutString("Page", page);
                    intent.PutExtras(bundle);
                }
                Start(intent);
            });
            Settle();
            string line;
            while ((line = Console.ReadLine()) != null && (line = line.Trim()) != "quit")
            {
                if (line.Length == 0) continue;
                var command = line;
                Console.WriteLine("> " + command);
                settling = true;
                Post(() => Run(command));
                Settle();
            }
            Console.Out.Flush();
            Environment.Exit(0);
        }

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        // The UI thread: runs posted work one at a time; shows the screen whenever the queue falls idle.
        private static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new UiContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                Try(action);
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                if (Interlocked.Decrement(ref pending) == 0 && !settling) Try(() => Render(false));
            }
        }

        private static void Try(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                while ((e is System.Reflection.TargetInvocationException || e is AggregateException) && e.InnerException != null) e = e.InnerException;
                Console.WriteLine("error: " + e.GetType().Name + ": " + e.Message.Replace('\n', ' '));
                Console.Error.WriteLine(e);
            }
        }

        // Waits until the app has been idle for 300 ms with no HTTP request or broadcast open (at most 15 s), then prints the screen.
        private static void Settle()
        {
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < 15000)
            {
                Thread.Sleep(20);
                if (Volatile.Read(ref pending) == 0 && Volatile.Read(ref http) <= 0 && Android.Content.BroadcastReceiver.Unfinished == 0 && Environment.TickCount64 - Interlocked.Read(ref lastWork) >= 300) break;
            }
            var done = new ManualResetEventSlim();
            Post(() =>
            {
                try
                {
                    Render(true);
                }
                finally
                {
                    settling = false;
                    done.Set();
                }
            });
            if (!done.Wait(30000)) Console.WriteLine("error: the UI thread does not respond");
        }

        // Counts the HttpClient requests in flight (System.Net.Http's diagnostic events). A request ends when the app
        // disposes of its answer, after reading it: the app's continuation is queued on the UI thread right after.
        private static void WatchHttp()
        {
            System.Diagnostics.DiagnosticListener.AllListeners.Subscribe(new Observer<System.Diagnostics.DiagnosticListener>(l =>
            {
                if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(new Observer<KeyValuePair<string, object>>(kv =>
                {
                    if (kv.Key == "System.Net.Http.Request") Interlocked.Increment(ref http);
                    else if (kv.Key != "System.Net.Http.Response") return;
                    else if (kv.Value.GetType().GetProperty("Response")?.GetValue(kv.Value) is HttpResponseMessage response && response.Content != null)
                        response.Content = new HandledContent(response.Content);
                    else HttpDone();
                }));
            }));
        }

        private static void HttpDone()
        {
            Interlocked.Exchange(ref lastWork, Environment.TickCount64);
            Interlocked.Decrement(ref http);
        }

        // An answer's body, passed on unchanged; its disposal ends the request.
        private sealed class HandledContent : HttpContent
        {
            private readonly HttpContent body;
            private int disposed;

            public HandledContent(HttpContent body)
            {
                this.body = body;
                foreach (var header in body.Headers) Headers.TryAddWithoutValidation(header.Key, header.Value);
            }

            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context) => body.CopyToAsync(stream);

            protected override bool TryComputeLength(out long length)
            {
                length = 0;
                return false;
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing && Interlocked.Exchange(ref disposed, 1) == 0)
                {
                    body.Dispose();
                    HttpDone();
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// The intent's flags play no part here, and a new instance is always made; the activity
        /// shown before is neither paused nor finished, where Android pauses it when another comes
        /// to the front.
        /// </summary>
        private static void Start(Intent intent)
        {
            var next = (Activity)Activator.CreateInstance(intent.ComponentType);
            next.Intent = intent;
            activity = next;
            // No saved state is ever passed here, unlike Android, which gives a Bundle when it
            // recreates an activity.
            next.DeviceCreate(null);
            next.DeviceResume();
        }

        private static void Run(string line)
        {
            var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? parts[1] : "", rest = line.Substring(parts[0].Length).Trim();
            switch (parts[0])
            {
                case "tap": Tap(arg); break;
                case "hold": Hold(arg); break;
                case "type": TypeText(arg, parts.Length > 2 ? parts[2] : ""); break;
                case "pick": Pick(arg, parts.Length > 2 ? parts[2] : ""); break;
                case "toggle": Toggle(arg); break;
                case "answer":
                    if (!DeviceHost.AnswerDialog(rest)) Console.WriteLine("no dialog");
                    break;
                // Finishing here leaves no earlier activity to come back to, unlike Android's back
                // stack.
                case "back": activity.DeviceBackPressed(); break;
                // Home only pauses the activity here, where Android would also stop it once it is
                // hidden.
                case "home": activity.DevicePause(); break;
                case "menu": Menu(); break;
                case "scan": Scan(rest); break;
                case "photo": Photo(rest); break;
                case "gps":
                    var ll = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (ll.Length == 2 && double.TryParse(ll[0], NumberStyles.Float, CultureInfo.InvariantCulture, out var lat) && double.TryParse(ll[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var lon)) Android.Locations.LocationManager.SetFix(lat, lon);
                    else Console.WriteLine("usage: gps LAT LON");
                    break;
                case "alarm": AlarmManager.FireAll(); break;
                case "notifications":
                    var posted = NotificationManager.Posted;
                    if (posted.Count == 0) Console.WriteLine("no notifications");
                    for (int i = 0; i < posted.Count; i++) Console.WriteLine($"[{i + 1}] notification: {posted[i].Notification.ContentTitle} | {posted[i].Notification.ContentText}");
                    break;
                case "open":
                    // The opened notification stays posted whatever its flags, where Android takes
                    // an auto-cancel notification down when it is tapped.
                    if (int.TryParse(arg, out var n) && n >= 1 && n <= NotificationManager.Posted.Count) Start(NotificationManager.Posted[n - 1].Notification.ContentIntent.Intent);
                    else Console.WriteLine("no notification " + arg);
                    break;
                case "log":
                    foreach (var l in Android.Util.Log.Lines.ToArray()) Console.WriteLine("log: " + l);
                    break;
                default: Console.WriteLine("unknown command"); break;
            }
        }

        private static void Photo(string file)
        {
            var camera = DeviceHost.Camera;
            if (camera == null || camera.Task.IsCompleted)
            {
                Console.WriteLine("no camera open");
                return;
            }
            // With no file given, generated random bytes written under the home's camera folder
            // stand for the shot a phone's camera would take.
            if (file.Length == 0)
            {
                file = Path.Combine(DeviceHost.Home, "camera", "IMG_" + DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + ".jpg");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                var body = new byte[20000];
                new Random(file.GetHashCode()).NextBytes(body);
                byte[] head = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 16, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 1, 0, 0, 1, 0, 1, 0, 0 };
                File.WriteAllBytes(file, head.Concat(body).Concat(new byte[] { 0xFF, 0xD9 }).ToArray());
            }
            else if (!File.Exists(file = Path.GetFullPath(file)))
            {
                Console.WriteLine("no such file: " + file);
                return;
            }
            DeviceHost.Camera = null;
            camera.TrySetResult(file);
        }

        private sealed class UiContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Program.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (Thread.CurrentThread == ui)
                {
                    d(state);
                    return;
                }
                var done = new ManualResetEventSlim();
                Exception error = null;
                Program.Post(() =>
                {
                    try
                    {
                        d(state);
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
                if (error != null) throw error;
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        private sealed class Observer<T> : IObserver<T>
        {
            private readonly Action<T> next;
            public Observer(Action<T> next) => this.next = next;
            public void OnNext(T value) => next(value);
            public void OnError(Exception error) { }
            public void OnCompleted() { }
        }
    }
}
