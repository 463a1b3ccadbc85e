// Stand-in plumbing: joins the stood-in libraries (Xamarin.Forms, Prism, Android, plugins) to the
// device console in stubs/Device. Nothing of the real libraries; only what the device needs to show
// and drive the app.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Stubs
{
    public class HostDialog
    {
        public string Title;
        public string Message;
        public string Accept;
        public string Cancel;
        public TaskCompletionSource<bool> Answer = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    public static class DeviceHost
    {
        private static readonly object sync = new object();

        // The phone's storage (--home).
        public static string Home = System.IO.Path.GetTempPath();

        // Runs an action on the device's UI thread; the device sets it. Inline until then.
        public static Action<Action> Post = a => a();

        // Lines the device prints once (toasts, log, opened links, ...).
        private static readonly List<string> messages = new List<string>();
        public static void Say(string line)
        {
            lock (sync) messages.Add(line);
        }
        public static List<string> TakeMessages()
        {
            lock (sync)
            {
                var copy = new List<string>(messages);
                messages.Clear();
                return copy;
            }
        }

        // Open dialogs, oldest first; `answer TEXT` resolves the first.
        public static readonly List<HostDialog> Dialogs = new List<HostDialog>();
        public static Task<bool> ShowDialog(string title, string message, string accept, string cancel)
        {
            var dialog = new HostDialog { Title = title, Message = message, Accept = accept, Cancel = cancel };
            lock (sync) Dialogs.Add(dialog);
            return dialog.Answer.Task;
        }
        public static bool AnswerDialog(string text)
        {
            HostDialog dialog;
            lock (sync)
            {
                if (Dialogs.Count == 0) return false;
                dialog = Dialogs[0];
                Dialogs.RemoveAt(0);
            }
            dialog.Answer.TrySetResult(dialog.Accept != null && string.Equals(text, dialog.Accept, StringComparison.OrdinalIgnoreCase));
            return true;
        }

        // The camera: set while the app waits for a picture; `photo FILE` completes it with a file path.
        public static TaskCompletionSource<string> Camera;
        public static Task<string> OpenCamera()
        {
            Camera = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
            return Camera.Task;
        }
    }
}
