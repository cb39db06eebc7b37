// Stand-in for the Android renderers: a text screen. After each page change and on `show` it
// prints the page's class and its visible named elements (x:Name), and it takes typed commands
// for what a finger would do. Alerts and action sheets print and wait for `answer`.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Attach makes the application's MainPage the shown page and shows it again whenever MainPage
    /// changes. Show and Navigated send the disappearing and appearing events and mark pages
    /// platform-enabled, then print the topmost page; a modal page takes precedence over the
    /// navigation stack. Commands reach elements through Find, which searches only the current page
    /// by StyleId and rejects hidden elements or ones of the wrong type. List rows are reached by
    /// index rather than by name, because Search stops at a ListView. Open dialogs wait in
    /// _dialogs, and answer settles the oldest one.
    /// </summary>
    public sealed class TextScreen
    {
        readonly TextWriter _out;
        readonly List<object> _dialogs = new List<object>();
        Application _application;
        Page _shown;

        internal TextScreen(TextWriter output) { _out = output; }

        internal void Print(string line)
        {
            lock (_out)
            {
                _out.WriteLine(line);
                _out.Flush();
            }
        }

        internal void Attach(Application application)
        {
            _application = application;
            application.PropertyChanged += (sender, e) =>
            {
                var page = application.MainPage;
                if (e.PropertyName == nameof(Application.MainPage))
                    Device.BeginInvokeOnMainThread(() => Show(page));
            };
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                lock (_dialogs) _dialogs.Add(args);
                Print($"[alert] {args.Title}: {args.Message?.Replace("\n", " ")} (answer {string.Join(" / ", new[] { args.Accept, args.Cancel }.Where(b => b != null))})");
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, Page.ActionSheetSignalName, (page, args) =>
            {
                lock (_dialogs) _dialogs.Add(args);
                var buttons = (args.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { args.Destruction, args.Cancel }).Where(b => b != null);
                Print($"[choose] {args.Title} (answer {string.Join(" / ", buttons)})");
            });
            Show(application.MainPage);
        }

        void Show(Page page)
        {
            if (page == null || page == _shown)
                return;
            var old = _shown;
            _shown = page;
            old?.SendDisappearing();
            if (page is NavigationPage navigation)
            {
                navigation.Pushed += (sender, e) => Navigated(navigation, navigation.Navigation.NavigationStack.Reverse().Skip(1).FirstOrDefault(), e.Page);
                navigation.Popped += (sender, e) => Navigated(navigation, e.Page, navigation.CurrentPage);
            }
            Enable(page);
            page.SendAppearing();
            PrintPage();
        }

        // As a renderer does: pages on screen can show alerts.
        static void Enable(Page page)
        {
            for (; page != null; page = (page as NavigationPage)?.CurrentPage)
                page.IsPlatformEnabled = true;
        }

        void Navigated(NavigationPage navigation, Page from, Page to)
        {
            if (navigation != _shown)
                return;
            if (from != to)
                from?.SendDisappearing();
            Enable(to);
            to?.SendAppearing();
            PrintPage();
        }

        Page Current()
        {
            var page = _shown;
            while (page is NavigationPage navigation && navigation.CurrentPage != null)
                page = navigation.CurrentPage;
            return page?.Navigation.ModalStack.LastOrDefault() ?? page;
        }

        void PrintPage()
        {
            var page = Current();
            if (page == null)
                return;
            Print("== " + page.GetType().Name);
            Walk(page);
            Print("");
        }

        void Walk(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            if (element.StyleId != null)
            {
                var text = Describe(element);
                if (text != null)
                    Print("  " + element.StyleId + " " + text);
            }
            if (element is ListView list)
            {
                var rows = Rows(list);
                for (var i = 0; i < rows.Count; i++)
                    Print($"    {i}: {CellText(rows[i])}");
                return;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
                Walk(child);
        }

        static string Describe(Element element)
        {
            var tap = element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any() ? " (tap)" : "";
            var disabled = element is VisualElement v && !v.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case Label label: return string.IsNullOrEmpty(LabelText(label)) && tap.Length == 0 ? null : Quote(LabelText(label)) + tap;
                case Button button: return "[button] " + Quote(button.Text) + disabled;
                case Entry entry: return "[entry] " + Quote(entry.Text) + (string.IsNullOrEmpty(entry.Text) && entry.Placeholder != null ? " (" + entry.Placeholder + ")" : "") + disabled;
                case Editor editor: return "[editor] " + Quote(editor.Text) + disabled;
                case Switch toggle: return "[switch] " + (toggle.IsToggled ? "on" : "off") + disabled;
                case CheckBox check: return "[check] " + (check.IsChecked ? "on" : "off") + disabled;
                case Image image: return image.Source == null && tap.Length == 0 ? null : "[image " + (image.Source as FileImageSource)?.File + "]" + tap;
                case WebView web: return "[web] " + Quote(Regex.Replace((web.Source as HtmlWebViewSource)?.Html ?? (web.Source as UrlWebViewSource)?.Url ?? "", "<[^>]*>", " ").Trim());
                case ActivityIndicator busy: return busy.IsRunning ? "[busy]" : null;
                case ProgressBar progress: return $"[progress {progress.Progress:P0}]";
                case ListView list: return $"[list] {Rows(list).Count} rows" + (list.IsPullToRefreshEnabled ? " (refresh)" : "") + (list.IsRefreshing ? " refreshing" : "");
                default: return tap.Length > 0 ? "[tap]" : null;
            }
        }

        static string ColorName(Color color) => typeof(Color).GetFields().FirstOrDefault(f => f.FieldType == typeof(Color) && (Color)f.GetValue(null) == color)?.Name ?? color.ToHex();

        static string LabelText(Label label) => label.FormattedText != null ? string.Concat(label.FormattedText.Spans.Select(s => s.Text)) : label.Text;

        static string Quote(string text) => "\"" + (text ?? "").Replace("\n", " ") + "\"";

        static IList<Cell> Rows(ListView list)
        {
            var items = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
            var rows = new List<Cell>();
            for (var i = 0; i < items.Count; i++)
                rows.Add(items[i]);
            return rows;
        }

        static string CellText(Cell cell)
        {
            switch (cell)
            {
                case TextCell text: return string.Join(" | ", new[] { text.Text, text.Detail }.Where(t => !string.IsNullOrEmpty(t)));
                case ViewCell view: return string.Join(" | ", Leaves(view.View).Select(CellPart).Where(t => !string.IsNullOrEmpty(t)));
                default: return cell.ToString();
            }
        }

        static IEnumerable<Element> Leaves(Element element)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                yield break;
            yield return element;
            foreach (var child in ((IElementController)element).LogicalChildren)
                foreach (var leaf in Leaves(child))
                    yield return leaf;
        }

        static string CellPart(Element element)
        {
            switch (element)
            {
                case Label label: return LabelText(label) + (label.TextColor.IsDefault ? "" : " (" + ColorName(label.TextColor) + ")");
                case Switch toggle: return toggle.IsToggled ? "[on]" : "[off]";
                case Button button: return "[" + button.Text + "]";
                default: return null;
            }
        }

        internal void Execute(string line)
        {
            var words = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
                return;
            var rest = words.Length > 1 ? words[1].Trim() : "";
            var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0])
                {
                    case "show": PrintPage(); break;
                    case "type": Type(args.FirstOrDefault(), rest.Length > args.FirstOrDefault()?.Length ? rest.Substring(args[0].Length + 1) : ""); break;
                    case "tap": Tap(rest); break;
                    case "toggle": Toggle(args.FirstOrDefault(), args.Length > 1 ? int.Parse(args[1]) : (int?)null); break;
                    case "select": Select(args.FirstOrDefault(), int.Parse(args[1])); break;
                    case "refresh": Refresh(rest); break;
                    case "answer": Answer(rest); break;
                    case "broadcast": Broadcast(args); break;
                    case "gps": Gps(args); break;
                    case "network": global::Android.Net.ConnectivityManager.Instance.Switch(rest != "off"); Print("[android] network " + (rest == "off" ? "off" : "on")); break;
                    default: Print("? unknown command: " + words[0]); break;
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is IndexOutOfRangeException || ex is IOException)
            {
                Print("? " + ex.Message);
            }
        }

        T Find<T>(string name) where T : class
        {
            var page = Current();
            var element = Named(page, name);
            if (element == null)
            {
                Print($"? no {name} on {page?.GetType().Name}");
                return null;
            }
            for (var e = element; e != null && e != page; e = e.Parent)
            {
                if (e is VisualElement visual && !visual.IsVisible)
                {
                    Print($"? {name} is not visible");
                    return null;
                }
            }
            if (!(element is T found))
            {
                Print($"? {name} is a {element.GetType().Name}");
                return null;
            }
            return found;
        }

        Element Named(Page page, string name)
        {
            if (page == null || string.IsNullOrEmpty(name))
                return null;
            return Search(page, name);
        }

        static Element Search(Element element, string name)
        {
            if (element.StyleId == name)
                return element;
            if (element is ListView)
                return null;
            return ((IElementController)element).LogicalChildren.Select(c => Search(c, name)).FirstOrDefault(e => e != null);
        }

        void Type(string name, string text)
        {
            var input = Find<InputView>(name);
            if (input != null)
                input.Text = text;
        }

        void Tap(string name)
        {
            var element = Find<Element>(name);
            switch (element)
            {
                case null: return;
                case VisualElement visual when !visual.IsEnabled: Print($"? {name} is disabled"); return;
                // Only Clicked fires here; Pressed and Released, which Android raises from the
                // touch itself, never do.
                case Button button: ((IButtonController)button).SendClicked(); return;
                case View view when view.GestureRecognizers.OfType<TapGestureRecognizer>().Any():
                    // Every tap recognizer fires once, whatever its NumberOfTapsRequired, where
                    // Android fires one only after that many taps.
                    foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        tap.SendTapped(view);
                    return;
                default: Print($"? {name} can't be tapped"); return;
            }
        }

        void Toggle(string name, int? row)
        {
            Element element = row.HasValue ? RowCell(name, row.Value) : Find<Element>(name);
            if (row.HasValue && element is ViewCell cell)
                element = Leaves(cell.View).OfType<Switch>().FirstOrDefault();
            switch (element)
            {
                case null: Print($"? nothing to toggle in {name}"); return;
                case VisualElement visual when !visual.IsEnabled: Print($"? {name} is disabled"); return;
                case Switch toggle: toggle.IsToggled = !toggle.IsToggled; return;
                case CheckBox check: check.IsChecked = !check.IsChecked; return;
                default: Print($"? {name} can't be toggled"); return;
            }
        }

        Cell RowCell(string name, int row)
        {
            var list = Find<ListView>(name);
            if (list == null)
                return null;
            var rows = Rows(list);
            if (row < 0 || row >= rows.Count)
            {
                Print($"? {name} has {rows.Count} rows");
                return null;
            }
            return rows[row];
        }

        void Select(string name, int row)
        {
            var cell = RowCell(name, row);
            if (cell != null)
                ((ListView)cell.Parent).NotifyRowTapped(row, cell);
        }

        void Refresh(string name)
        {
            var list = Find<ListView>(name);
            if (list == null)
                return;
            if (!list.IsPullToRefreshEnabled)
                Print($"? {name} can't be pulled to refresh");
            else
                list.BeginRefresh();
        }

        void Answer(string text)
        {
            object dialog;
            lock (_dialogs)
                dialog = _dialogs.FirstOrDefault();
            switch (dialog)
            {
                case null:
                    Print("? no alert to answer");
                    return;
                case AlertArguments alert when alert.Accept != null && string.Equals(text, alert.Accept, StringComparison.OrdinalIgnoreCase):
                    Close(dialog, () => alert.SetResult(true));
                    return;
                case AlertArguments alert when alert.Accept == null || string.Equals(text, alert.Cancel, StringComparison.OrdinalIgnoreCase):
                    Close(dialog, () => alert.SetResult(false));
                    return;
                case ActionSheetArguments sheet when (sheet.Buttons ?? Enumerable.Empty<string>()).Concat(new[] { sheet.Cancel, sheet.Destruction })
                        .FirstOrDefault(b => string.Equals(b, text, StringComparison.OrdinalIgnoreCase)) is string choice:
                    Close(dialog, () => sheet.SetResult(choice));
                    return;
                default:
                    Print("? not one of the answers");
                    return;
            }
        }

        void Close(object dialog, Action result)
        {
            lock (_dialogs)
                _dialogs.Remove(dialog);
            result();
        }

        void Broadcast(string[] args)
        {
            // ACTION, or PACKAGE/CLASS for an explicit broadcast to one receiver.
            var component = args[0].Split('/', 2);
            var intent = component.Length == 2
                ? new global::Android.Content.Intent().SetComponent(new global::Android.Content.ComponentName(component[0], component[1]))
                : new global::Android.Content.Intent(args[0]);
            foreach (var pair in args.Skip(1).Select(a => a.Split('=', 2)))
            {
                if (pair[1].StartsWith("@"))
                    intent.PutExtra(pair[0], File.ReadAllBytes(pair[1].Substring(1)));
                else if (bool.TryParse(pair[1], out var flag))
                    intent.PutExtra(pair[0], flag);
                else
                    intent.PutExtra(pair[0], pair[1]);
            }
            ActivityThread.BroadcastFromScreen(intent);
        }

        void Gps(string[] args)
        {
            var manager = global::Android.Locations.LocationManager.Instance;
            if (args[0] == "off" || args[0] == "on")
            {
                manager.Switch(args[0] == "on");
                Print("[gps] " + args[0] + ", no position");
                return;
            }
            manager.SetFix(double.Parse(args[0], System.Globalization.CultureInfo.InvariantCulture), double.Parse(args[1], System.Globalization.CultureInfo.InvariantCulture));
            Print($"[gps] at {args[0]} {args[1]}");
        }
    }
}
