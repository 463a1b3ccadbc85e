// Stand-in for the phone's display and touch screen: prints the visible element tree as numbered text
// lines and turns the user's taps, typing and picks into the controls' own events.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Microcharts.Forms;
using Rg.Plugins.Popup.Services;
using Stubs;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using ZXing.Net.Mobile.Forms;

namespace FreezerDevice
{
    public static partial class Program
    {
        private static readonly List<object> targets = new List<object>();
        private static string lastScreen;

        private static void Render(bool force)
        {
            foreach (var message in DeviceHost.TakeMessages()) Console.WriteLine(message);
            if (Android.App.Activity.ResumedCount == 0) // the app is in the background while no activity is resumed
            {
                targets.Clear();
                if (force) Console.WriteLine("(app in background)");
                return;
            }
            var text = Screen();
            if (force || text != lastScreen) Console.Write(text);
            lastScreen = text;
        }

        private static string Screen()
        {
            targets.Clear();
            var sb = new StringBuilder();
            var main = Xamarin.Forms.Application.Current?.MainPage;
            var chain = new List<Page>();
            for (var p = main; p != null; p = p is MasterDetailPage md ? md.Detail : p is NavigationPage np ? np.CurrentPage : null) chain.Add(p);
            var top = chain.LastOrDefault();
            var title = chain.Select(p => p.Title).LastOrDefault(t => !string.IsNullOrEmpty(t));
            var name = top?.GetType().Name ?? "no page";
            sb.Append("=== ").Append(title == null || title == name ? name : title + " (" + name + ")").Append(" ===\n");
            foreach (var p in chain) foreach (var t in p.ToolbarItems) Add(sb, t, "toolbar", string.Join(" ", new[] { t.Text, FileOf(t.IconImageSource) }.Where(x => !string.IsNullOrEmpty(x))));
            if (top != null) Walk(sb, top);
            if (main is MasterDetailPage menu && menu.IsPresented && menu.Master != null)
            {
                sb.Append("menu:\n");
                Walk(sb, menu.Master);
            }
            foreach (var popup in PopupNavigation.Instance.PopupStack)
            {
                sb.Append("popup:\n");
                Walk(sb, popup);
            }
            foreach (var d in DeviceHost.Dialogs.ToArray()) sb.Append($"dialog: {d.Title} | {d.Message} |{(d.Accept != null ? " [" + d.Accept + "]" : "")}{(d.Cancel != null ? " [" + d.Cancel + "]" : "")}\n");
            return sb.Append("---\n").ToString();
        }

        private static void Walk(StringBuilder sb, Element e)
        {
            if (e is VisualElement v && !v.IsVisible) return;
            var taps = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            switch (e)
            {
                case Label l:
                    if (taps || !string.IsNullOrEmpty(l.Text)) Add(sb, e, taps ? "label (tap)" : "label", l.Text);
                    return;
                case Button b:
                    // A button without text shows the image beside it (ImgButtonEn lays a clear button over its image).
                    var image = string.IsNullOrEmpty(b.Text) ? b.Parent?.LogicalChildren.OfType<Image>().FirstOrDefault(i => i.IsVisible) : null;
                    Add(sb, e, Kind(b, "button"), image != null ? FileOf(image.Source) : b.Text);
                    return;
                case ImageButton ib:
                    Add(sb, e, Kind(ib, "button"), FileOf(ib.Source));
                    return;
                case Xamarin.Forms.Entry en:
                    Add(sb, e, Kind(en, Hint(en.IsReadOnly ? "read-only entry" : "entry", en.Placeholder)), en.IsPassword ? new string('*', en.Text?.Length ?? 0) : en.Text);
                    return;
                case Editor ed:
                    Add(sb, e, Kind(ed, Hint("editor", ed.Placeholder)), ed.Text);
                    return;
                case Picker pk:
                    var items = pk.Items.Select((x, i) => i + "=" + x);
                    Add(sb, e, Kind(pk, Hint("picker", pk.Title)), pk.SelectedItem + " {" + string.Join(", ", items) + "}");
                    return;
                case Switch sw:
                    Add(sb, e, Kind(sw, "switch"), sw.IsToggled ? "on" : "off");
                    return;
                case ListView lv:
                    var cells = lv.Cells;
                    Add(sb, e, "list", cells.Count + " rows");
                    for (int r = 0; r < cells.Count; r++) sb.Append($"[{targets.Count}.{r}] row: {string.Join(" | ", Texts(cells[r]))}{(cells[r].ContextActions.Count > 0 ? " (hold)" : "")}\n");
                    return;
                case Image im:
                    if (taps) Add(sb, e, "image (tap)", FileOf(im.Source));
                    return;
                case ProgressBar pb:
                    Add(sb, e, "progress", pb.Progress.ToString("0.##", CultureInfo.InvariantCulture));
                    return;
                case ChartView cv:
                    Add(sb, e, "chart", cv.Chart == null ? "" : string.Join(", ", cv.Chart.Entries.Select(x => x.Label + "=" + x.Value.ToString("0.##", CultureInfo.InvariantCulture))));
                    return;
                case Map map:
                    var region = map.VisibleRegion == null ? "" : $"region {Pos(map.VisibleRegion.Center)}; ";
                    Add(sb, e, "map", region + string.Join("; ", map.Pins.Select(p => $"pin {p.Label} ({p.Address}) at {Pos(p.Position)}")));
                    return;
                case ZXingScannerView zx:
                    Add(sb, e, "scanner", zx.IsScanning ? "scanning" : "idle");
                    return;
            }
            if (taps) Add(sb, e, "area (tap)", string.Join(" | ", Texts(e)));
            foreach (var child in e.LogicalChildren) Walk(sb, child);
        }

        private static void Add(StringBuilder sb, object target, string kind, string text)
        {
            targets.Add(target);
            sb.Append('[').Append(targets.Count).Append("] ").Append(kind).Append(": ").Append((text ?? "").Replace("\r", "").Replace("\n", " / ")).Append('\n');
        }

        private static string Kind(VisualElement v, string kind) => v.IsEnabled ? kind : kind + " (disabled)";

        private static string Hint(string kind, string hint) => string.IsNullOrEmpty(hint) ? kind : kind + " (" + hint + ")";

        private static string FileOf(ImageSource source) => source is FileImageSource f ? f.File : source?.ToString();

        private static string Pos(Position p) => p.Latitude.ToString(CultureInfo.InvariantCulture) + "," + p.Longitude.ToString(CultureInfo.InvariantCulture);

        // The texts and images a list row shows; a label's colour when it has a named one other than black.
        private static IEnumerable<string> Texts(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            var text = e is Label l ? (string.IsNullOrEmpty(l.Text) ? null : l.Text + ColorName(l.TextColor)) : e is Button b ? b.Text : e is Xamarin.Forms.Entry en ? en.Text : e is Editor ed ? ed.Text : e is Image im ? FileOf(im.Source) : null;
            if (!string.IsNullOrEmpty(text)) yield return text.Replace("\r", "").Replace("\n", " / ");
            foreach (var child in e.LogicalChildren) foreach (var t in Texts(child)) yield return t;
        }

        private static string ColorName(Color color) => color.Equals(Color.Default) || color.Equals(Color.Black) ? "" : " (" + color + ")";

        private static T Target<T>(string number) where T : class
        {
            if (int.TryParse(number, out var n) && n >= 1 && n <= targets.Count && targets[n - 1] is T t) return t;
            Console.WriteLine($"no {(typeof(T) == typeof(object) ? "element" : typeof(T).Name.ToLowerInvariant())} {number}");
            return null;
        }

        private static void Tap(string what)
        {
            var parts = what.Split('.');
            if (parts.Length > 1)
            {
                var list = Target<ListView>(parts[0]);
                if (list == null) return;
                if (!int.TryParse(parts[1], out var r) || r < 0 || r >= list.Cells.Count) Console.WriteLine("no row " + what);
                else if (parts.Length == 2) list.TapItem(r);
                else if (int.TryParse(parts[2], out var k) && k >= 0 && k < list.Cells[r].ContextActions.Count) list.Cells[r].ContextActions[k].Activate();
                else Console.WriteLine("no action " + what);
                return;
            }
            var target = Target<object>(what);
            if (target is VisualElement v && !v.IsEnabled) Console.WriteLine("disabled");
            else if (target is MenuItem item) item.Activate();
            else if (target is Button button) button.SendClicked();
            else if (target is ImageButton imageButton) imageButton.SendClicked();
            else if (target is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
            {
                // Every tap recognizer fires once, whatever its NumberOfTapsRequired; on a phone a
                // double-tap recognizer needs two taps.
                foreach (var g in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList()) g.SendTapped(view);
            }
            else if (target != null) Console.WriteLine("not tappable");
        }

        private static void Hold(string what)
        {
            var parts = what.Split('.');
            var list = Target<ListView>(parts[0]);
            if (list == null) return;
            // Holding only lists a row's context actions; on a phone a long press opens the action
            // menu on the row itself.
            if (parts.Length != 2 || !int.TryParse(parts[1], out var r) || r < 0 || r >= list.Cells.Count)
            {
                Console.WriteLine("no row " + what);
                return;
            }
            var actions = list.Cells[r].ContextActions;
            if (actions.Count == 0) Console.WriteLine("no actions");
            for (int k = 0; k < actions.Count; k++) Console.WriteLine($"[{what}.{k}] action: {actions[k].Text}");
        }

        private static void TypeText(string number, string text)
        {
            var target = Target<View>(number);
            // The whole text is set in one assignment, so the control gets a single TextChanged
            // for the full string, not one per key as from a phone keyboard.
            if (target is InputView input && input.IsReadOnly) Console.WriteLine("read-only");
            else if (target is Xamarin.Forms.Entry en) en.Text = text;
            else if (target is Editor ed) ed.Text = text;
            else if (target != null) Console.WriteLine("not a text field");
        }

        private static void Pick(string number, string index)
        {
            var picker = Target<Picker>(number);
            if (picker == null) return;
            // Index -1 clears the selection, which the picker dialog on a phone does not offer.
            if (int.TryParse(index, out var i) && i >= -1 && i < picker.Items.Count) picker.SelectedIndex = i;
            else Console.WriteLine("no item " + index);
        }

        private static void Toggle(string number)
        {
            var toggle = Target<Switch>(number);
            if (toggle != null) toggle.IsToggled = !toggle.IsToggled;
        }

        private static void Menu()
        {
            if (Xamarin.Forms.Application.Current?.MainPage is MasterDetailPage menu) menu.IsPresented = !menu.IsPresented;
            else Console.WriteLine("no menu");
        }

        private static void Scan(string code)
        {
            var scanner = targets.OfType<ZXingScannerView>().FirstOrDefault();
            if (scanner == null) Console.WriteLine("no scanner");
            else scanner.RaiseScanResult(new ZXing.Result(code, null, null, ZXing.BarcodeFormat.QR_CODE));
        }
    }
}
