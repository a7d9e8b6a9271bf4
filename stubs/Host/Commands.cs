// The phone's stand-in: the Phone a person or a test drives, one command at a time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace ObneLin.Host
{
    /// <summary>Starts the app as a phone does and runs commands on it. Start sets up the platform
    /// once per process and creates the App; Run executes one command, waits until the app is idle
    /// and returns what was printed meanwhile.</summary>
    public sealed class Phone : IDisposable
    {
        static MainThread _main;
        readonly TextWriter _echo;
        Capture _out;
        TextWriter _oldOut;
        List<Node> _last = new List<Node>();

        /// <param name="echo">where printed lines also go as they happen (the terminal), or null</param>
        public Phone(TextWriter echo = null) { _echo = echo; }

        public Application App { get; private set; }
        public bool Ended { get; private set; }
        public TimeSpan IdleTimeout { get; set; } = TimeSpan.FromSeconds(10);

        /// <summary>Starts a new App (in dataFolder, if given: sets OBNELIN_DATA) and returns what it printed.</summary>
        public string Start(string dataFolder = null)
        {
            if (dataFolder != null) Environment.SetEnvironmentVariable("OBNELIN_DATA", dataFolder);
            if (_out == null)
            {
                _oldOut = Console.Out;
                _out = new Capture(_echo);
                Console.SetOut(_out);
            }
            if (_main == null) SetUp();
            Dialogs.Clear();
            _main.Invoke(() =>
            {
                _main.NewApp();
                App = AppParts.CreateApp();
                Screen.Watch(App, _main);
                Screen.Update();
                App.SendStart();
            });
            WaitIdle();
            return _out.Take();
        }

        static void SetUp()
        {
            var italian = new CultureInfo("it-IT");
            // The culture is fixed to it-IT for every thread, whatever the host machine's setting,
            // whereas a real phone uses the locale its user chose.
            CultureInfo.DefaultThreadCurrentCulture = italian;
            CultureInfo.DefaultThreadCurrentUICulture = italian;
            _main = new MainThread();
            _main.Invoke(() =>
            {
                CultureInfo.CurrentCulture = italian;
                CultureInfo.CurrentUICulture = italian;
            });
            HttpWatch.Start();
            Device.PlatformServices = new HostPlatformServices(_main);
            Device.Info = new HostDeviceInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new HostSystemResources());
            Dialogs.Subscribe();
            AppParts.Register();
        }

        /// <summary>Runs one command and returns everything printed since the last Run.</summary>
        public string Run(string command)
        {
            command = command?.Trim() ?? "";
            if (command.Length > 0)
            {
                try { _main.Invoke(() => Execute(command)); }
                catch (Exception e) { MainThread.Crash(e); }
                WaitIdle();
            }
            return _out.Take();
        }

        public void Dispose()
        {
            // The app ends: its live channel connections close.
            TheChat.Core.Services.ChatService.CloseAll();
            if (_out != null) Console.SetOut(_oldOut);
            _out = null;
        }

        /// <summary>Waits until the app is idle: nothing queued on the main thread, no async void
        /// method running (unless a dialog waits for the user), no HTTP request in flight, no timer
        /// about to fire for the first time, for 150 ms in a row; at most IdleTimeout.</summary>
        void WaitIdle()
        {
            var deadline = DateTime.UtcNow + IdleTimeout;
            DateTime? quiet = null;
            while (true)
            {
                var now = DateTime.UtcNow;
                string busy = _main.BusyWith(Dialogs.AnyOpen);
                if (busy != null) quiet = null;
                else if (quiet == null) quiet = now;
                else if (now - quiet >= TimeSpan.FromMilliseconds(150)) return;
                if (now > deadline)
                {
                    Console.Out.WriteLine($"[busy] {busy ?? "still"}");
                    return;
                }
                Thread.Sleep(10);
            }
        }

        // ---- commands, on the main thread ----

        void Execute(string command)
        {
            int space = command.IndexOf(' ');
            string verb = (space < 0 ? command : command.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : command.Substring(space + 1).Trim();
            bool asleep = Screen.Asleep;
            if (asleep && (verb == "push" || verb == "notification" || verb == "link")) Resume();
            else if (asleep && verb != "resume" && verb != "sleep" && verb != "quit")
            {
                Console.Out.WriteLine("[error] the app is in the background: resume first");
                return;
            }
            switch (verb)
            {
                case "show": Show(); break;
                case "tap": Tap(Find(rest)); break;
                case "type": WithNumber(rest, (node, text) => Type(node, text)); break;
                case "toggle": Toggle(Find(rest)); break;
                case "pick": WithNumber(rest, (node, value) => Pick(node, value)); break;
                case "swipe": Swipe(rest); break;
                case "refresh": Refresh(); break;
                case "back": Back(); break;
                case "answer": Dialogs.Answer(rest); break;
                case "push":
                    var parts = rest.Split(new[] { '|' }, 2);
                    AppParts.Push(parts[0].Trim(), parts.Length > 1 ? parts[1].Trim() : "", foreground: !asleep);
                    break;
                case "notification":
                    if (!int.TryParse(rest, out int id) || !((Plugin.LocalNotification.NotificationService)Plugin.LocalNotification.LocalNotificationCenter.Current).Open(id))
                        Console.Out.WriteLine($"[error] no notification #{rest}");
                    break;
                case "link":
                    if (Uri.TryCreate(rest, UriKind.Absolute, out var uri)) App.SendOnAppLinkRequestReceived(uri);
                    else Console.Out.WriteLine($"[error] not a URI: {rest}");
                    break;
                case "sleep": Sleep(); break;
                case "resume": Resume(); break;
                case "quit": Ended = true; break;
                default:
                    Console.Out.WriteLine($"[error] unknown command: {verb} (show | tap N | tap TEXT | type N TEXT | toggle N | pick N VALUE"
                        + " | swipe N left|right | refresh | back | answer TEXT | push TITLE|BODY | notification N | link URI | sleep | resume | quit)");
                    break;
            }
        }

        void Show()
        {
            Screen.Update();
            _last = Screen.Walk();
            Console.Out.WriteLine(Screen.Title());
            Console.Out.Write(Screen.Format(_last));
            foreach (var line in Dialogs.Lines) Console.Out.WriteLine(line);
        }

        /// <summary>Element N of the last show, or the first one now showing the text.</summary>
        Node Find(string what)
        {
            if (int.TryParse(what, out int n))
            {
                if (n >= 1 && n <= _last.Count) return _last[n - 1];
                Console.Out.WriteLine($"[error] no element {n} in the last show");
                return null;
            }
            Screen.Update();
            var node = Screen.Walk().FirstOrDefault(x => x.Text != null && x.Text.IndexOf(what, StringComparison.OrdinalIgnoreCase) >= 0);
            if (node == null) Console.Out.WriteLine($"[error] nothing shows \"{what}\"");
            return node;
        }

        void WithNumber(string rest, Action<Node, string> action)
        {
            int space = rest.IndexOf(' ');
            var node = Find(space < 0 ? rest : rest.Substring(0, space));
            if (node != null) action(node, space < 0 ? "" : rest.Substring(space + 1));
        }

        void Tap(Node node)
        {
            if (node == null) return;
            var e = node.Element;
            if (e is VisualElement v && !Screen.IsEnabled(v))
            {
                Console.Out.WriteLine($"[error] {node.Kind} is disabled");
                return;
            }
            if (e is ToolbarItem toolbar) ((IMenuItemController)toolbar).Activate();
            else if (node.Kind == "Tab") ((TabbedPage)e.Parent).CurrentPage = (Page)e;
            else if (node.IsItem) Select(node);
            else if (e is IButtonController button)
            {
                // Pressed, Released and Clicked are sent back to back with no time between them,
                // unlike a finger held on a real screen.
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
            }
            else if (e is Switch || e is CheckBox || e is RadioButton) Toggle(node);
            else if (!TapGestures(node)) Console.Out.WriteLine($"[tap] {node.Kind} does nothing");
        }

        /// <summary>Tap gestures of the element or its nearest ancestor that has
        /// some; inside a list item without any, the tap selects the item.</summary>
        bool TapGestures(Node node)
        {
            for (var e = node.Element; e != null && !(e is Page); e = e.Parent)
            {
                if (e is View view)
                {
                    var taps = view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
                    if (taps.Count > 0)
                    {
                        // Only recognizers needing at most one tap fire. If every recognizer needs
                        // more taps, the first one fires anyway, which a single tap on a phone
                        // would not do.
                        foreach (var tap in taps.Where(t => t.NumberOfTapsRequired <= 1).DefaultIfEmpty(taps[0])) tap.SendTapped(view);
                        return true;
                    }
                }
                if (e == node.ItemRoot)
                {
                    Select(node);
                    return true;
                }
            }
            return false;
        }

        /// <summary>Selects a list item as a tap on it does.</summary>
        void Select(Node node)
        {
            switch (node.Owner)
            {
                case ListView list:
                    var cell = node.ItemRoot as Cell;
                    if (list.IsGroupingEnabled)
                    {
                        var place = list.TemplatedItems.GetGroupAndIndexOfItem(node.Item);
                        list.NotifyRowTapped(place.Item1, place.Item2, cell);
                    }
                    else list.NotifyRowTapped(0, list.TemplatedItems.IndexOf(cell), cell);
                    break;
                case CarouselView carousel:
                    carousel.CurrentItem = node.Item;
                    break;
                case SelectableItemsView selectable:
                    if (selectable.SelectionMode == SelectionMode.Single) selectable.SelectedItem = node.Item;
                    else if (selectable.SelectionMode == SelectionMode.Multiple)
                    {
                        if (selectable.SelectedItems.Contains(node.Item)) selectable.SelectedItems.Remove(node.Item);
                        else selectable.SelectedItems.Add(node.Item);
                    }
                    break;
                default:
                    Console.Out.WriteLine($"[tap] {node.Kind} does nothing");
                    break;
            }
        }

        void Type(Node node, string text)
        {
            switch (node.Element)
            {
                case InputView input:
                    // The text is cut to MaxLength and set in one step, so TextChanged fires once
                    // with the whole text rather than once per keystroke as on a phone.
                    if (input.MaxLength >= 0 && text.Length > input.MaxLength) text = text.Substring(0, input.MaxLength);
                    input.Text = text;
                    // Completed, or the search button for a SearchBar, is always sent after
                    // typing, as if the user pressed the keyboard's return key; a phone sends it
                    // only when they do.
                    if (input is Entry entry) ((IEntryController)entry).SendCompleted();
                    else if (input is Editor editor) ((IEditorController)editor).SendCompleted();
                    else if (input is SearchBar search) ((ISearchBarController)search).OnSearchButtonPressed();
                    break;
                case EntryCell cell:
                    cell.Text = text;
                    ((IEntryCellController)cell).SendCompleted();
                    break;
                default:
                    Console.Out.WriteLine($"[error] cannot type into {node.Kind}");
                    break;
            }
        }

        void Toggle(Node node)
        {
            switch (node?.Element)
            {
                case null: return;
                case Switch s: s.IsToggled = !s.IsToggled; break;
                case CheckBox c: c.IsChecked = !c.IsChecked; break;
                case RadioButton r: r.IsChecked = true; break;
                case SwitchCell cell: cell.On = !cell.On; break;
                default: Console.Out.WriteLine($"[error] cannot toggle {node.Kind}"); break;
            }
        }

        void Pick(Node node, string value)
        {
            switch (node.Element)
            {
                case Picker picker:
                    int index = Match(picker.Items, value);
                    if (index < 0) Console.Out.WriteLine($"[error] no choice \"{value}\"");
                    else picker.SelectedIndex = index;
                    break;
                case DatePicker datePicker:
                    if (Date(value) is DateTime date) datePicker.Date = date;
                    break;
                case TimePicker timePicker:
                    if (TimeSpan.TryParseExact(value, @"hh\:mm", CultureInfo.InvariantCulture, out var time)) timePicker.Time = time;
                    else Console.Out.WriteLine($"[error] not a time (HH:mm): {value}");
                    break;
                default:
                    var selectedDate = node.Element.GetType().GetProperty("SelectedDate");
                    if (selectedDate == null) PickInside(node, value);
                    else if (Date(value) is DateTime day) selectedDate.SetValue(node.Element, day);
                    break;
            }
        }

        static DateTime? Date(string value)
        {
            if (DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)) return date;
            Console.Out.WriteLine($"[error] not a date (yyyy-MM-dd): {value}");
            return null;
        }

        /// <summary>Segments, chips, carousel items …: taps the element inside node showing the value.</summary>
        void PickInside(Node node, string value)
        {
            var nodes = Screen.Walk();
            int at = nodes.FindIndex(n => n.Element == node.Element);
            var inside = nodes.Skip(at + 1).TakeWhile(n => at >= 0 && n.Depth > nodes[at].Depth).ToList();
            int index = Match(inside.Select(n => n.Text).ToList(), value);
            if (index < 0) Console.Out.WriteLine($"[error] no choice \"{value}\" in {node.Kind}");
            else Tap(inside[index]);
        }

        /// <summary>Index of the text equal to value (ignoring case), else of the first containing it.</summary>
        public static int Match(IList<string> texts, string value)
        {
            for (int i = 0; i < texts.Count; i++)
                if (string.Equals(texts[i]?.Trim(), value.Trim(), StringComparison.OrdinalIgnoreCase)) return i;
            for (int i = 0; i < texts.Count; i++)
                if (texts[i] != null && texts[i].IndexOf(value.Trim(), StringComparison.OrdinalIgnoreCase) >= 0) return i;
            return -1;
        }

        /// <summary>`swipe N left|right|up|down` on element N (or its nearest ancestor that takes
        /// the swipe; left or up on a list that loads more scrolls it to its end); `swipe left|right|up|down` on the page.</summary>
        void Swipe(string rest)
        {
            var words = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || !Enum.TryParse(words[words.Length - 1], true, out SwipeDirection direction))
            {
                Console.Out.WriteLine("[error] swipe N left|right|up|down");
                return;
            }
            if (words.Length > 1)
            {
                var node = Find(string.Join(" ", words.Take(words.Length - 1)));
                if (node == null) return;
                for (var e = node.Element; e != null && !(e is Page); e = e.Parent)
                    if (SwipeOn(e, direction)) return;
            }
            else if (Descendants(Screen.Chain(Screen.Top()).LastOrDefault()).Any(e => SwipeOn(e, direction))) return;
            Console.Out.WriteLine($"[swipe] nothing takes a swipe {direction.ToString().ToLowerInvariant()}");
        }

        static bool SwipeOn(Element e, SwipeDirection direction)
        {
            if (e is SwipeView swipeView)
            {
                var items = direction == SwipeDirection.Right ? swipeView.LeftItems : direction == SwipeDirection.Left ? swipeView.RightItems
                    : direction == SwipeDirection.Down ? swipeView.TopItems : swipeView.BottomItems;
                var item = items?.OfType<ISwipeItem>().FirstOrDefault();
                if (item == null) return false;
                // The first item on that side is invoked at once. On a phone the swipe only
                // reveals the items and the user then taps one, unless the items are set to
                // execute on swipe.
                item.OnInvoked();
                return true;
            }
            // A swipe toward a list's end scrolls it there: the list asks for more items, as on a phone.
            if (e is ItemsView list && list.RemainingItemsThreshold >= 0 && (direction == SwipeDirection.Left || direction == SwipeDirection.Up))
            {
                list.SendRemainingItemsThresholdReached();
                return true;
            }
            if (!(e is View view)) return false;
            var swipes = view.GestureRecognizers.OfType<SwipeGestureRecognizer>().Where(s => s.Direction.HasFlag(direction)).ToList();
            foreach (var swipe in swipes) swipe.SendSwiped(view, direction);
            return swipes.Count > 0;
        }

        /// <summary>The visible elements inside an element, depth first.</summary>
        static IEnumerable<Element> Descendants(Element root)
        {
            if (root == null || root is VisualElement v && !v.IsVisible) yield break;
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren)
                foreach (var e in Descendants(child)) yield return e;
        }

        /// <summary>Pull to refresh on the first RefreshView (or refreshable ListView) of the page.</summary>
        void Refresh()
        {
            foreach (var e in Descendants(Screen.Chain(Screen.Top()).LastOrDefault()))
            {
                if (e is RefreshView refresh && refresh.IsEnabled)
                {
                    refresh.IsRefreshing = true;
                    return;
                }
                if (e is ListView list && list.IsPullToRefreshEnabled)
                {
                    list.BeginRefresh();
                    return;
                }
            }
            Console.Out.WriteLine("[error] nothing to refresh on this page");
        }

        /// <summary>The hardware back button (see CONTRACT "Prism").</summary>
        void Back()
        {
            var top = Screen.Top();
            if (top == null || top.SendBackButtonPressed()) return;
            if (App.MainPage.Navigation.ModalStack.Count > 0) App.MainPage.Navigation.PopModalAsync();
            else
            {
                Console.Out.WriteLine("[back] the app goes to the background");
                Sleep();
            }
        }

        void Sleep()
        {
            if (Screen.Asleep) return;
            Screen.Disappear();
            Screen.Asleep = true;
            App.SendSleep();
        }

        void Resume()
        {
            if (!Screen.Asleep) return;
            Screen.Asleep = false;
            AppParts.ApplyNotificationSetting();
            App.SendResume();
            Screen.SyncPages();
        }

        /// <summary>Console.Out while the phone runs: keeps what is printed for Run, and echoes it.</summary>
        sealed class Capture : TextWriter
        {
            readonly StringBuilder _text = new StringBuilder();
            readonly TextWriter _echo;
            public Capture(TextWriter echo) { _echo = echo; }
            public override Encoding Encoding => Encoding.UTF8;

            public override void Write(char value)
            {
                lock (_text) _text.Append(value);
                _echo?.Write(value);
            }

            public override void Write(string value)
            {
                lock (_text) _text.Append(value);
                _echo?.Write(value);
            }

            public string Take()
            {
                lock (_text)
                {
                    var text = _text.ToString();
                    _text.Clear();
                    return text;
                }
            }
        }
    }
}
