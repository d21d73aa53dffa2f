// Stand-in for Xamarin.Forms' Android platform and renderers (not served here): the console screen. It shows the
// current page as text (alerts, popups and modal pages on top): its title, then each visible element that shows text
// or takes input, numbered; a tap or typing on element N does what the renderer would (command, Clicked, gesture,
// selection, toggle, text changed + completed). Main-thread work runs on the screen's thread until it is idle.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Internals;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms.Platform.ConsoleScreen
{
    // The main thread: Device's queue, and a count of the async void work (commands, handlers) not yet finished.
    public static class MainLoop
    {
        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Device.BeginInvokeOnMainThread(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (!Device.IsInvokeRequired) { d(state); return; }
                using (var done = new ManualResetEventSlim())
                {
                    Post(s => { try { d(s); } finally { done.Set(); } }, state);
                    done.Wait();
                }
            }
            public int Busy;
            public override void OperationStarted() => Interlocked.Increment(ref Busy);
            public override void OperationCompleted()
            {
                Interlocked.Decrement(ref Busy);
                Device.BeginInvokeOnMainThread(() => { }); // wakes the pump when it finished off the main thread
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        // One per started app, so that work left waiting by an earlier app (a test before) does not count.
        static Context _main = new Context();

        // How long the queue must stay empty to count as idle, and how long a running command may stay silent.
        public static TimeSpan Grace { get; set; } = TimeSpan.FromMilliseconds(100);
        public static TimeSpan BusyGrace { get; set; } = TimeSpan.FromSeconds(5);
        public static int Busy => Volatile.Read(ref _main.Busy);

        // A new app starts: the calling thread is its main thread.
        public static void Install()
        {
            _main = new Context();
            Enter();
        }

        // The calling thread becomes the main thread if it is not already.
        public static void Enter()
        {
            if (Device.IsInvokeRequired || !Device.HasMainThread) Device.UseCurrentThreadAsMain();
            if (SynchronizationContext.Current != _main) SynchronizationContext.SetSynchronizationContext(_main);
        }

        // Runs queued work until nothing is queued for Grace and no command is running (or one waits for an answer).
        public static void RunUntilIdle(TimeSpan max, TimeSpan grace, Action<Exception> error)
        {
            Enter();
            var end = DateTime.UtcNow + max;
            while (true)
            {
                try { Device.RunPending(); }
                catch (Exception e) { error(e); continue; }
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero) return;
                var wait = Busy > 0 && Dialogs.Current == null ? BusyGrace : grace;
                if (!Device.WaitForPending(wait < left ? wait : left)) return;
            }
        }
    }

    public class Screen
    {
        sealed class Item
        {
            public int Depth;
            public string Text, Key;
            public Action Tap;
            public Action<string> Type;
        }

        static readonly List<Item> Notices = new List<Item>();

        // A notification (the Android status bar): shown above every page until tapped; the tap runs `tapped`.
        public static void Notify(string text, Action tapped = null)
        {
            var it = new Item { Text = "[notificação] " + Clean(text), Key = Clean(text) };
            it.Tap = () => { lock (Notices) Notices.Remove(it); tapped?.Invoke(); };
            lock (Notices) Notices.Add(it);
        }

        // A new app starts (Forms.Init): alerts, popups and notifications of an earlier one are gone.
        internal static void Clear()
        {
            foreach (var d in Dialogs.Pending) Dialogs.Close(d);
            foreach (var p in PopupNavigation.Instance.PopupStack.Reverse().ToList()) PopupNavigation.Instance.RemovePageAsync(p);
            lock (Notices) Notices.Clear();
        }

        readonly Dictionary<PromptArguments, string> _prompts = new Dictionary<PromptArguments, string>();
        readonly List<Exception> _errors = new List<Exception>();
        TextWriter _log;

        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);
        // Exceptions thrown by main-thread work (on a phone: a crash).
        public IReadOnlyList<Exception> Errors => _errors;
        // The activity was finished (back on the first page).
        public bool Closed => FormsAppCompatActivity.Current?.IsFinishing == true;

        public void RunUntilIdle() => RunUntilIdle(Timeout);
        public void RunUntilIdle(TimeSpan max) => RunUntilIdle(max, Leaf());

        // Runs main-thread work until idle; rows that came into view raise ItemAppearing (and that work runs); a page
        // that has just come up gets PageGrace more for the work it starts late (timers).
        void RunUntilIdle(TimeSpan max, Page before)
        {
            var end = DateTime.UtcNow + max;
            var grace = MainLoop.Grace;
            while (true)
            {
                MainLoop.RunUntilIdle(end - DateTime.UtcNow, grace, e =>
                {
                    _errors.Add(e);
                    _log?.WriteLine("[erro] " + e.GetType().Name + ": " + e.Message);
                });
                var now = Leaf();
                bool changed = now != before;
                before = now;
                grace = changed ? PageGrace : MainLoop.Grace;
                if (!(changed | Appear(false)) || DateTime.UtcNow >= end) return;
            }
        }

        public static TimeSpan PageGrace { get; set; } = TimeSpan.FromMilliseconds(500);

        static Page Leaf()
        {
            var p = Showing(out _);
            return p == null ? null : Chain(p).Last();
        }

        // A phone shows the first rows of a list; scrolling (`rolar`) brings the rest into view.
        const int Rows = 8;
        readonly ConditionalWeakTable<ListView, HashSet<Cell>> _appeared = new ConditionalWeakTable<ListView, HashSet<Cell>>();

        bool Appear(bool all)
        {
            bool any = false;
            var page = Showing(out _);
            if (page == null) return false;
            foreach (var e in Descend(Chain(page).Last()))
            {
                if (e is ListView lv)
                {
                    var seen = _appeared.GetOrCreateValue(lv);
                    var cells = lv.TemplatedItems.ToList();
                    seen.IntersectWith(cells);
                    for (int i = 0; i < cells.Count && (all || i < Rows); i++)
                        if (seen.Add(cells[i])) { lv.SendCellAppearing(cells[i]); any = true; }
                }
                else if (all && e is ItemsView iv && iv.RemainingItemsThreshold >= 0) { iv.SendRemainingItemsThresholdReached(); any = true; }
            }
            return any;
        }

        static IEnumerable<Element> Descend(Element e)
        {
            if (e is VisualElement v && !v.IsVisible) yield break;
            yield return e;
            foreach (var c in e.LogicalChildren.ToList())
                foreach (var d in Descend(c)) yield return d;
        }

        // Before an action: what is still queued runs, so the numbers are those of the screen as printed.
        void Before()
        {
            MainLoop.Enter();
            if (Device.HasPending || MainLoop.Busy > 0 || Appear(false)) RunUntilIdle();
        }

        // Scrolls the lists of the page to their end.
        public void Scroll()
        {
            Before();
            Appear(true);
            RunUntilIdle();
        }

        public string Render()
        {
            var (head, items) = Scan();
            var sb = new StringBuilder();
            foreach (var h in head) sb.AppendLine(h);
            for (int i = 0; i < items.Count; i++)
                sb.Append(' ', 2 * items[i].Depth).Append(i + 1).Append(". ").AppendLine(items[i].Text);
            return sb.ToString();
        }

        public void Tap(int n) => Act(items => n >= 1 && n <= items.Count ? items[n - 1] : null, "elemento " + n, it => Run(it.Tap, it));
        public void Tap(string text) => Act(items => Find(items, text, i => i.Tap != null), text, it => Run(it.Tap, it));
        public void Type(int n, string text) => Act(items => n >= 1 && n <= items.Count ? items[n - 1] : null, "elemento " + n, it => Type(it, text));
        public void Type(string name, string text) => Act(items => Find(items, name, i => i.Type != null), name, it => Type(it, text));

        // The hardware back button: closes a pending alert, else the top popup, else as the activity does.
        public void Back()
        {
            Before();
            var page = Leaf();
            switch (Dialogs.Current)
            {
                case AlertArguments a: a.SetResult(false); break;
                case ActionSheetArguments s: s.SetResult(null); break;
                case PromptArguments p: p.SetResult(null); break;
                default:
                    var picker = FocusedPicker(Showing(out _));
                    if (picker != null) { picker.Unfocus(); break; }
                    var activity = FormsAppCompatActivity.Current;
                    Rg.Plugins.Popup.Popup.SendBackPressed(() => { if (activity != null) activity.OnBackPressed(); else FormsAppCompatActivity.SendBack(Application.Current); });
                    break;
            }
            RunUntilIdle(Timeout, page);
        }

        // The home button and back to the app: the activity pauses and stops, then restarts and resumes.
        public void Home()
        {
            Before();
            FormsAppCompatActivity.Current?.Leave();
            FormsAppCompatActivity.Current?.Return();
            RunUntilIdle();
        }

        // Reads commands (one a line) until `quit` or the end of the input, printing the screen after each.
        public void Run(TextReader input, TextWriter output)
        {
            _log = output;
            bool echo = !ReferenceEquals(input, Console.In) || Console.IsInputRedirected;
            RunUntilIdle(Timeout, null);
            output.Write(Render());
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line == "quit" || line == "sair") break;
                if (echo) output.WriteLine("> " + line);
                try { Do(line); }
                catch (Exception e) { output.WriteLine("? " + e.Message); }
                output.WriteLine();
                output.Write(Closed ? "(app fechado)" + Environment.NewLine : Render());
            }
            _log = null;
        }

        // One input line: N, N: text, name: text, back, home, or an element's text; an empty line only waits.
        public void Do(string line)
        {
            var m = Regex.Match(line, @"^(\d+)\s*:\s?(.*)$");
            int n;
            if (line.Length == 0) RunUntilIdle();
            else if (line == "back" || line == "voltar") Back();
            else if (line == "scroll" || line == "rolar") Scroll();
            else if (line == "home" || line == "início") Home();
            else if (m.Success) Type(int.Parse(m.Groups[1].Value), m.Groups[2].Value);
            else if (int.TryParse(line, out n)) Tap(n);
            else
            {
                int c = line.IndexOf(':');
                var name = c > 0 ? line.Substring(0, c).Trim() : null;
                if (name != null && Find(Scan().Items, name, i => i.Type != null)?.Type != null) Type(name, line.Substring(c + 1).TrimStart());
                else Tap(line);
            }
        }

        void Act(Func<List<Item>, Item> find, string what, Action<Item> act)
        {
            Before();
            var it = find(Scan().Items) ?? throw new InvalidOperationException("Não há " + what + " na tela.");
            var page = Leaf();
            act(it);
            RunUntilIdle(Timeout, page);
        }

        static void Run(Action a, Item it)
        {
            if (a == null) throw new InvalidOperationException("\"" + it.Key + "\" não é tocável.");
            a();
        }

        static void Type(Item it, string text)
        {
            if (it.Type == null) throw new InvalidOperationException("\"" + it.Key + "\" não recebe texto.");
            it.Type(text);
        }

        // By text: the element's own text (button, label, placeholder…), else one of the texts on an item's line, or
        // the text after a check mark.
        static Item Find(List<Item> items, string text, Func<Item, bool> preferred)
        {
            text = text.Trim();
            var tests = new Func<Item, bool>[]
            {
                i => i.Key == text,
                i => string.Equals(i.Key, text, StringComparison.OrdinalIgnoreCase),
                i => i.Key != null && i.Key.Split(" | ").Any(k => string.Equals(k, text, StringComparison.OrdinalIgnoreCase)),
                i => i.Key != null && Regex.IsMatch(i.Key, @"^[(\[].?[)\]] " + Regex.Escape(text) + "$", RegexOptions.IgnoreCase), // "(x) text", "[ ] text"
            };
            return tests.Select(t => items.Where(t).OrderBy(i => preferred(i) ? 0 : 1).FirstOrDefault()).FirstOrDefault(i => i != null);
        }

        // ---------------- what is shown ----------------

        (List<string> Head, List<Item> Items) Scan()
        {
            var head = new List<string>();
            List<Item> items;
            lock (Notices) items = Notices.ToList();
            var dialog = Dialogs.Current;
            var page = Showing(out bool popup);
            var picker = dialog == null ? FocusedPicker(page) : null;
            if (dialog != null) ScanDialog(dialog, head, items);
            else if (picker != null) ScanPicker(picker, head, items);
            else if (page != null) ScanPage(page, popup ? "popup" : null, head, items);
            else head.Add("(sem página)");
            return (head, items);
        }

        // The page on top: the last popup, else the last modal page, else the main page.
        static Page Showing(out bool popup)
        {
            var popups = PopupNavigation.Instance.PopupStack;
            var app = Application.Current;
            popup = popups.Count > 0;
            if (popup) return popups[popups.Count - 1];
            if (app?.Modals.Count > 0) return app.Modals[app.Modals.Count - 1];
            return app?.MainPage;
        }

        // The page and the pages it shows: a NavigationPage's current page, a MasterDetailPage's detail (or open menu).
        static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            for (var p = page; p != null; p = p is NavigationPage np ? np.CurrentPage : p is MasterDetailPage m ? (m.IsPresented ? m.Master : m.Detail) : null)
                chain.Add(p);
            return chain;
        }

        static string Title(params string[] parts) => "== " + string.Join(" ", parts.Select(Clean).Where(p => p != "")) + " ==";

        // The name of a field without placeholder: the plain label just before it.
        static string Caption(List<Item> items)
        {
            var last = items.LastOrDefault();
            return last != null && last.Tap == null && last.Type == null ? last.Key : null;
        }

        static void Add(List<Item> items, int depth, string text, string key, Action tap = null, Action<string> type = null)
            => items.Add(new Item { Depth = depth, Text = text, Key = key, Tap = tap, Type = type });

        void ScanDialog(object dialog, List<string> head, List<Item> items)
        {
            switch (dialog)
            {
                case AlertArguments a:
                    head.Add(Title(a.Title));
                    if (Clean(a.Message) != "") head.Add(Clean(a.Message));
                    if (a.Cancel != null) Add(items, 0, "[" + a.Cancel + "]", a.Cancel, () => a.SetResult(false));
                    if (a.Accept != null) Add(items, 0, "[" + a.Accept + "]", a.Accept, () => a.SetResult(true));
                    break;
                case ActionSheetArguments s:
                    head.Add(Title(s.Title));
                    foreach (var b in s.Buttons.Concat(new[] { s.Destruction, s.Cancel }).Where(b => b != null))
                        Add(items, 0, "[" + b + "]", b, () => s.SetResult(b));
                    break;
                case PromptArguments p:
                    head.Add(Title(p.Title));
                    if (Clean(p.Message) != "") head.Add(Clean(p.Message));
                    if (!_prompts.TryGetValue(p, out var text)) text = p.InitialValue ?? "";
                    var ph = Clean(p.Placeholder);
                    Add(items, 0, "<" + (ph != "" ? ph + ": " : "") + text + ">", ph, null,
                        t => _prompts[p] = p.MaxLength >= 0 && t.Length > p.MaxLength ? t.Substring(0, p.MaxLength) : t);
                    if (p.Cancel != null) Add(items, 0, "[" + p.Cancel + "]", p.Cancel, () => { _prompts.Remove(p); p.SetResult(null); });
                    if (p.Accept != null) Add(items, 0, "[" + p.Accept + "]", p.Accept, () => { _prompts.Remove(p); p.SetResult(text); });
                    break;
            }
        }

        // A focused picker (tapped, or Focus() called even when hidden) shows Android's picker dialog.
        static VisualElement FocusedPicker(Page page)
            => page == null ? null : Chain(page).Last().Descendants().OfType<VisualElement>().FirstOrDefault(v => (v is Picker || v is DatePicker) && v.IsFocused);

        static void ScanPicker(VisualElement picker, List<string> head, List<Item> items)
        {
            if (picker is Picker pk)
            {
                head.Add(Title(Caption(items) ?? ""));
                var names = Names(pk);
                for (int i = 0; i < names.Count; i++)
                {
                    int index = i;
                    Add(items, 0, (i == pk.SelectedIndex ? "* " : "- ") + Clean(names[i]), Clean(names[i]), () => { pk.SelectedIndex = index; pk.Unfocus(); });
                }
            }
            else if (picker is DatePicker dp)
            {
                head.Add(Title(dp.Date.ToString("D")));
                Add(items, 0, "<" + dp.Date.ToString(dp.Format ?? "d") + ">", "data", null, t => { PickDate(dp, t); dp.Unfocus(); });
                Add(items, 0, "[OK]", "OK", dp.Unfocus);
            }
            Add(items, 0, "[Cancelar]", "Cancelar", picker.Unfocus);
        }

        static void ScanPage(Page page, string kind, List<string> head, List<Item> items)
        {
            var chain = Chain(page);
            var md = chain.OfType<MasterDetailPage>().LastOrDefault();
            var leaf = chain[chain.Count - 1];
            head.Add(Title(kind, leaf.Title));
            if (md != null && md.Master != null && !md.IsPresented) Add(items, 0, "[menu]", "menu", () => md.IsPresented = true);
            foreach (var t in chain.SelectMany(p => p.ToolbarItems).ToList())
            {
                var name = Name(Clean(t.Text), t, MenuItem.CommandProperty, t.IconImageSource);
                Add(items, 0, "[" + name + "]" + (t.IsEnabled ? "" : " (desativado)"), name, t.Activate);
            }
            if (leaf is ContentPage cp && cp.Content != null) Walk(cp.Content, 0, false, items);
        }

        // One element and what it holds; `inputsOnly` inside items and tappable views, whose texts are on their own line.
        static void Walk(Element e, int depth, bool inputsOnly, List<Item> items)
        {
            if (e is VisualElement ve && !ve.IsVisible) return;
            Renderers.Attach(e);
            string off = e is VisualElement v2 && !v2.IsEnabled ? " (desativado)" : "";
            switch (e)
            {
                case Label l:
                    {
                        var text = Text(l);
                        var taps = Taps(l, l.GestureRecognizers.Concat(l.FormattedText?.Spans.SelectMany(s => s.GestureRecognizers) ?? Enumerable.Empty<IGestureRecognizer>()));
                        if (taps != null) { var name = Name(text, l, null, null); Add(items, depth, "[" + name + "]" + off, name, taps); }
                        else if (!inputsOnly && text != "") Add(items, depth, text, text);
                        return;
                    }
                case Button b:
                    {
                        var name = Name(Clean(b.Text), b, Button.CommandProperty, b.ImageSource);
                        Add(items, depth, "[" + name + "]" + off, name, b.SendClicked);
                        return;
                    }
                case InputView iv:
                    {
                        var text = iv.Text ?? "";
                        var ph = Clean(iv.Placeholder);
                        Add(items, depth, "<" + (ph != "" ? ph + ": " : "") + text + ">" + off, ph != "" ? ph : Caption(items) ?? Clean(iv.Text), () => iv.Focus(), t => TypeInto(iv, t));
                        return;
                    }
                case Switch sw:
                    Add(items, depth, (sw.IsToggled ? "(on)" : "(off)") + off, sw.IsToggled ? "on" : "off", () => { if (sw.IsEnabled) sw.IsToggled = !sw.IsToggled; });
                    return;
                case CheckBox cb:
                    Add(items, depth, (cb.IsChecked ? "[x]" : "[ ]") + off, cb.IsChecked ? "x" : "", () => { if (cb.IsEnabled) cb.IsChecked = !cb.IsChecked; });
                    return;
                case Picker pk:
                    {
                        Add(items, depth, "<" + Shown(pk) + ">" + off, Caption(items) ?? Shown(pk), () => pk.Focus(), t => Choose(pk, t));
                        return;
                    }
                case DatePicker dp:
                    Add(items, depth, "<" + dp.Date.ToString(dp.Format ?? "d") + ">" + off, Caption(items) ?? dp.Date.ToString(dp.Format ?? "d"), () => dp.Focus(), t => PickDate(dp, t));
                    return;
                case WebView wv:
                    if (inputsOnly) return;
                    if (!(wv.Source is HtmlWebViewSource página)) { Add(items, depth, "<web: " + (wv.Source as UrlWebViewSource)?.Url + ">", "web"); return; }
                    // An HTML page: its text, then each link, which a tap follows (WebView.Navigating first).
                    string Visível(string html) => Clean(WebUtility.HtmlDecode(Regex.Replace(html ?? "", "<[^>]*>", " ")));
                    if (Visível(página.Html) != "") Add(items, depth, Visível(página.Html), Visível(página.Html));
                    foreach (Match a in Regex.Matches(página.Html ?? "", @"<a\s[^>]*href=""([^""]*)""[^>]*>(.*?)</a>", RegexOptions.Singleline | RegexOptions.IgnoreCase))
                    {
                        var url = WebUtility.HtmlDecode(a.Groups[1].Value);
                        Add(items, depth, "[" + Visível(a.Groups[2].Value) + "]", Visível(a.Groups[2].Value), () => wv.SendNavigating(url));
                    }
                    return;
                case ActivityIndicator ai:
                    if (ai.IsRunning && !inputsOnly) Add(items, depth, "(carregando)", "carregando");
                    return;
                case ListView lv:
                    Header(lv.Header, depth, inputsOnly, items);
                    var cells = lv.TemplatedItems;
                    for (int i = 0; i < cells.Count; i++)
                    {
                        var cell = cells[i];
                        int index = i;
                        var mark = lv.SelectedItem != null && Equals(lv.SelectedItem, cell.BindingContext) ? "* " : "- ";
                        Action tap = () => lv.NotifyRowTapped(index);
                        if (cell is ViewCell vc && vc.View != null) ItemLine(vc.View, depth, mark, tap, items);
                        else if (cell is TextCell tc)
                        {
                            var text = Clean(tc.Text);
                            Add(items, depth, mark + text, text, tap);
                        }
                    }
                    Header(lv.Footer, depth, inputsOnly, items);
                    return;
                case ItemsView iv:
                    var sv = iv as StructuredItemsView;
                    var sel = iv as SelectableItemsView;
                    Header(sv?.Header, depth, inputsOnly, items);
                    for (int i = 0; i < iv.ItemViews.Count; i++)
                    {
                        var view = iv.ItemViews[i];
                        int index = i;
                        var item = view.BindingContext;
                        bool selected = sel != null && item != null && (Equals(sel.SelectedItem, item) || (sel.SelectionMode == SelectionMode.Multiple && sel.SelectedItems?.Contains(item) == true));
                        ItemLine(view, depth, selected ? "* " : "- ", () => iv.SendItemTapped(index), items);
                    }
                    Header(sv?.Footer, depth, inputsOnly, items);
                    return;
            }
            if (e is Layout<View> layout && BindableLayout.GetItemsSource(layout) != null)
            {
                foreach (var child in layout.Children.ToList()) ItemLine(child, depth, "- ", null, items);
                return;
            }
            if (e is View view2)
            {
                var taps = Taps(view2, view2.GestureRecognizers);
                if (taps != null)
                {
                    var name = Name(Texts(view2), view2, null, null);
                    Add(items, depth, "[" + name + "]" + off, name, taps);
                    depth++;
                    inputsOnly = true;
                }
            }
            foreach (var c in Children(e)) Walk(c, depth, inputsOnly, items);
        }

        // An item view: one line with its texts (a tap fires its own tap gesture, else selects the item), then its inputs.
        static void ItemLine(View view, int depth, string mark, Action select, List<Item> items)
        {
            if (!view.IsVisible) return;
            if (!(view is Layout || view is Label || view is Image))
            {
                Walk(view, depth, false, items);
                return;
            }
            var text = Texts(view);
            var tap = Taps(view, view.GestureRecognizers) ?? select;
            if (text == "" && tap == null)
            {
                foreach (var c in Children(view)) Walk(c, depth, false, items);
                return;
            }
            if (text == "") text = Name("", view, null, null);
            Add(items, depth, mark + text, text, tap);
            foreach (var c in Children(view)) Walk(c, depth + 1, true, items);
        }

        static void Header(object header, int depth, bool inputsOnly, List<Item> items)
        {
            if (header is View v) Walk(v, depth, inputsOnly, items);
            else if (header is string s && !inputsOnly && Clean(s) != "") Add(items, depth, Clean(s), Clean(s));
        }

        static IEnumerable<Element> Children(Element e)
        {
            if (e is ListView || e is ItemsView) return Enumerable.Empty<Element>();
            if (e is ViewCell vc) return vc.View != null ? new Element[] { vc.View } : Enumerable.Empty<Element>();
            return e.LogicalChildren.OfType<View>().ToList();
        }

        // The texts of the labels inside an element (not those with a tap of their own, nor in nested lists), joined.
        static string Texts(Element e)
        {
            var list = new List<string>();
            void Collect(Element x)
            {
                if (x is VisualElement v && !v.IsVisible) return;
                if (x != e && x is View xv && xv.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) return; // on its own line
                if (x is Label l && Text(l) != "") list.Add(Text(l));
                if (x is ListView || x is ItemsView) return;
                foreach (var c in Children(x)) Collect(c);
            }
            Collect(e);
            return string.Join(" | ", list);
        }

        // An icon alone says what the page binds it to: the path and its value (e.g. "Viewed: False").
        static string Text(Label l)
        {
            var texto = l.FormattedText != null ? l.FormattedText.ToString() : l.Text;
            if (Clean(texto) == "" && !string.IsNullOrEmpty(texto) && l.Slot(Label.TextProperty, false)?.Binding is Binding b && b.Path != Binding.SelfPath)
                return b.Path + ": " + b.SourceValue();
            return Clean(texto);
        }

        // Shown text: icon-font glyphs (private use area) dropped, line breaks and runs of spaces made one space.
        static string Clean(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            var sb = new StringBuilder(s.Length);
            foreach (var ch in s)
                if (ch < '\uE000' || ch > '\uF8FF') sb.Append(char.IsWhiteSpace(ch) ? ' ' : ch);
            return Regex.Replace(sb.ToString(), " {2,}", " ").Trim();
        }

        // A name for an element without text: its AutomationId, its image, or its command's name in words
        // ("BindingContext.BuscarProdutosCommand": "Buscar produtos").
        static string Name(string text, Element e, BindableProperty command, ImageSource image)
        {
            if (text != "") return text;
            if (!string.IsNullOrEmpty(e.AutomationId)) return e.AutomationId;
            image ??= ImageOf(e);
            var file = image is FileImageSource f ? f.File : (image as UriImageSource)?.Uri?.AbsolutePath;
            if (!string.IsNullOrEmpty(file)) return Path.GetFileNameWithoutExtension(file);
            var binding = (command != null ? e.Slot(command, false)?.Binding : null) ?? e.Slot(TouchEffect.CommandProperty, false)?.Binding;
            if (binding == null && e is View v) binding = v.GestureRecognizers.OfType<TapGestureRecognizer>().Select(g => g.Slot(TapGestureRecognizer.CommandProperty, false)?.Binding).FirstOrDefault(b => b != null);
            var path = (binding as Binding)?.Path;
            if (path == null || path == Binding.SelfPath) return e.GetType().Name;
            path = Regex.Replace(path.Substring(path.LastIndexOf('.') + 1), "Command$", "");
            return Regex.Replace(path, @"(?<=\p{Ll})\p{Lu}", m => " " + m.Value.ToLowerInvariant());
        }

        // The image an element shows (Image, CachedImage…: a Source property), or the first one inside it.
        static ImageSource ImageOf(Element e)
            => e.GetType().GetProperties().FirstOrDefault(p => p.Name == "Source" && typeof(ImageSource).IsAssignableFrom(p.PropertyType))?.GetValue(e) as ImageSource
               ?? e.LogicalChildren.Select(ImageOf).FirstOrDefault(i => i != null);

        static Action Taps(View sender, IEnumerable<IGestureRecognizer> recognizers)
        {
            var taps = recognizers.OfType<TapGestureRecognizer>().Where(t => t.Command != null || t.HasTapped).ToList();
            if (taps.Count == 0) return null;
            return () => { if (sender.IsEnabled) foreach (var t in taps) t.SendTapped(sender); };
        }

        // ---------------- input ----------------

        static void TypeInto(InputView iv, string text)
        {
            if (!iv.IsEnabled) throw new InvalidOperationException("O campo não aceita texto agora.");
            iv.Focus();
            iv.Text = text;
            iv.Unfocus();
            if (iv is Entry en) en.SendCompleted();
            else if (iv is SearchBar sb) sb.OnSearchButtonPressed();
        }

        static List<string> Names(Picker p)
        {
            var names = new List<string>();
            foreach (var item in p.ItemsSource ?? (System.Collections.IList)new object[0])
            {
                names.Add(item?.ToString() ?? "");
            }
            return names;
        }

        static string Shown(Picker p)
        {
            var names = Names(p);
            return p.SelectedIndex >= 0 && p.SelectedIndex < names.Count ? Clean(names[p.SelectedIndex]) : "";
        }

        static void Choose(Picker p, string text)
        {
            if (!p.IsEnabled) throw new InvalidOperationException("O campo não aceita escolha agora.");
            var names = Names(p).Select(Clean).ToList();
            int i = names.FindIndex(n => string.Equals(n, text.Trim(), StringComparison.OrdinalIgnoreCase));
            if (i < 0 && int.TryParse(text, out int k) && k >= 1 && k <= names.Count) i = k - 1;
            if (i < 0) throw new InvalidOperationException("\"" + text + "\" não é uma das opções: " + string.Join(", ", names));
            p.SelectedIndex = i;
        }

        static void PickDate(DatePicker dp, string text)
        {
            if (!dp.IsEnabled) throw new InvalidOperationException("O campo não aceita data agora.");
            // As shown first (the picker's Format), else as the culture reads it.
            if (!DateTime.TryParseExact(text.Trim(), dp.Format ?? "d", CultureInfo.CurrentCulture, DateTimeStyles.None, out var d)
                && !DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out d) && !DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                throw new InvalidOperationException("\"" + text + "\" não é uma data.");
            dp.Date = d;
        }
    }
}
