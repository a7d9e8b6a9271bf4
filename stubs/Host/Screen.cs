// The phone's stand-in: what the screen shows. Keeps the shown pages appearing, realizes the views
// as renderers would (platform enabled, laid out, list items built from their templates) and
// turns the page on top into numbered lines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace ObneLin.Host
{
    /// <summary>One numbered line of `show`.</summary>
    public sealed class Node
    {
        public int Depth;
        public Element Element;   // a view, a Cell, a tab's page or a ToolbarItem
        public string Kind;
        public string Text;
        public string Extra;
        public bool Tappable;
        public Element Owner;     // for list items: the ListView or ItemsView
        public object Item;       // the item, on the item's line and on the lines inside it
        public Element ItemRoot;  // the item's view or cell
        public bool IsItem;

        public override string ToString() => Kind + (string.IsNullOrEmpty(Text) ? ":" : ": " + Text) + Extra;
    }

    public static class Screen
    {
        /// <summary>
        /// The screen is always 360x640, the scaled size of HostDeviceInfo, and never turns or
        /// resizes. A real phone's window can change size when it rotates. Update lays the top page
        /// out to exactly these bounds.
        /// </summary>
        public static readonly Rectangle Bounds = new Rectangle(0, 0, 360, 640);
        static List<Page> _appeared = new List<Page>();
        static readonly HashSet<Page> _watched = new HashSet<Page>();
        static readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews =
            new ConditionalWeakTable<ItemsView, Dictionary<object, View>>();
        static MainThread _main;
        static bool _dirty;
        public static bool Asleep;

        /// <summary>The page on top: the last modal page (but the one being popped), else MainPage.</summary>
        public static Page Top(Page popping = null)
        {
            var app = Application.Current;
            if (app?.MainPage == null) return null;
            var modals = app.MainPage.Navigation.ModalStack.Where(p => p != popping).ToList();
            return modals.Count > 0 ? modals[modals.Count - 1] : app.MainPage;
        }

        /// <summary>The page on top and the pages it shows inside (NavigationPage, TabbedPage …).</summary>
        public static List<Page> Chain(Page page)
        {
            var chain = new List<Page>();
            while (page != null)
            {
                chain.Add(page);
                page = page is FlyoutPage f ? f.Detail : (page as IPageContainer<Page>)?.CurrentPage;
            }
            return chain;
        }

        /// <summary>Watches the app as the platform does; called once per App.</summary>
        public static void Watch(Application app, MainThread main)
        {
            _main = main;
            _appeared = new List<Page>();
            _watched.Clear();
            Asleep = false;
            app.PropertyChanged += (s, e) => { if (e.PropertyName == "MainPage") Changed(); };
            app.ModalPushed += (s, e) => Changed();
            // The platform swaps the pages while the modal page is popped, before ModalPopped.
            app.ModalPopping += (s, e) => SyncPages(e.Modal);
            app.ModalPopped += (s, e) => Changed();
            app.DescendantAdded += (s, e) => MarkDirty();
        }

        static void Changed()
        {
            SyncPages();
            MarkDirty();
        }

        static void MarkDirty()
        {
            if (_dirty) return;
            _dirty = true;
            _main.Enqueue(Update);
        }

        /// <summary>Sends Disappearing to the pages no longer shown and Appearing to the new ones,
        /// as the platform does when the page on top changes.</summary>
        public static void SyncPages(Page popping = null)
        {
            var chain = Chain(Top(popping));
            foreach (var page in chain)
            {
                page.IsPlatformEnabled = true;
                if (_watched.Add(page))
                {
                    if (page is NavigationPage nav)
                    {
                        nav.Pushed += (s, e) => Changed();
                        nav.Popped += (s, e) => Changed();
                        nav.PoppedToRoot += (s, e) => Changed();
                    }
                    if (page is MultiPage<Page> multi) multi.CurrentPageChanged += (s, e) => Changed();
                    if (page is FlyoutPage flyout) flyout.PropertyChanged += (s, e) => { if (e.PropertyName == "Detail") Changed(); };
                }
            }
            if (Asleep) return;
            var old = _appeared;
            _appeared = chain;
            for (int i = old.Count - 1; i >= 0; i--)
                if (!chain.Contains(old[i])) old[i].SendDisappearing();
            foreach (var page in chain) page.SendAppearing();
        }

        public static void Disappear()
        {
            for (int i = _appeared.Count - 1; i >= 0; i--) _appeared[i].SendDisappearing();
            _appeared = new List<Page>();
        }

        /// <summary>What renderers do for the views on screen: platform enabled, page laid out.</summary>
        public static void Update()
        {
            _dirty = false;
            var app = Application.Current;
            if (app?.MainPage == null) return;
            SyncPages();
            Enable(app.MainPage);
            foreach (var modal in app.MainPage.Navigation.ModalStack) Enable(modal);
            var top = Top();
            try
            {
                if (top.Bounds != Bounds) top.Layout(Bounds);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("[layout] " + e);
            }
        }

        static void Enable(Element e)
        {
            if (e is VisualElement ve) ve.IsPlatformEnabled = true;
            if (e is WebView web) WebBrowser.Watch(web);
            foreach (var child in ((IElementController)e).LogicalChildren) Enable(child);
        }

        // ---- show ----

        public static List<Node> Walk()
        {
            var nodes = new List<Node>();
            var top = Top();
            if (top != null) new Walker(nodes).Page(top, 0);
            return nodes;
        }

        public static string Title()
        {
            var chain = Chain(Top());
            if (chain.Count == 0) return "(no page)";
            var leaf = chain[chain.Count - 1];
            return leaf.GetType().Name + (string.IsNullOrEmpty(leaf.Title) ? "" : $" \"{Clean(leaf.Title)}\"");
        }

        public static string Format(List<Node> nodes)
        {
            var text = new StringBuilder();
            for (int i = 0; i < nodes.Count; i++)
                text.AppendLine($"{i + 1,3} {new string(' ', nodes[i].Depth * 2)}{nodes[i]}");
            return text.ToString();
        }

        public static string Clean(string text) =>
            text == null ? null : Regex.Replace(text, @"\s*[\r\n]+\s*", " / ").Trim();

        public static string ImageName(object source)
        {
            switch (source)
            {
                case null: return null;
                case string s: return System.IO.Path.GetFileName(s);
                case FileImageSource f: return System.IO.Path.GetFileName(f.File);
                case UriImageSource u: return u.Uri == null ? null : System.IO.Path.GetFileName(u.Uri.AbsolutePath);
                case FontImageSource g: return g.Glyph;
                case Uri uri: return System.IO.Path.GetFileName(uri.AbsolutePath);
                default: return source.GetType().Name;
            }
        }

        /// <summary>Enabled, and so are its parents.</summary>
        public static bool IsEnabled(VisualElement v)
        {
            for (Element e = v; e != null; e = e.Parent)
                if (e is VisualElement x && !x.IsEnabled) return false;
            return true;
        }

        public static bool HasTap(Element e) =>
            e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any();

        sealed class Walker
        {
            readonly List<Node> _nodes;
            public Walker(List<Node> nodes) { _nodes = nodes; }

            public void Page(Page page, int depth)
            {
                if (page is FlyoutPage flyout)
                {
                    if (flyout.IsPresented) Page(flyout.Flyout, depth);
                    Page(flyout.Detail, depth);
                    return;
                }
                if (page is TabbedPage tabs)
                {
                    foreach (var tab in tabs.Children)
                        Add(new Node { Depth = depth, Element = tab, Kind = "Tab", Text = Clean(tab.Title), Tappable = true,
                            Extra = tab == tabs.CurrentPage ? " [selected]" : "" });
                }
                if (page is IPageContainer<Page> container)
                {
                    if (container.CurrentPage != null) Page(container.CurrentPage, depth);
                    return;
                }
                foreach (var item in page.ToolbarItems)
                    Add(new Node { Depth = depth, Element = item, Kind = "ToolbarItem", Text = Clean(item.Text) ?? ImageName(item.IconImageSource), Tappable = true });
                foreach (var child in ((IElementController)page).LogicalChildren) View(child, depth, null);
            }

            void Add(Node node) => _nodes.Add(node);

            void View(Element e, int depth, Node item)
            {
                if (e == null) return;
                if (e is VisualElement ve)
                {
                    if (!ve.IsVisible) return;
                    ve.IsPlatformEnabled = true;
                }
                var node = Describe(e);
                bool gesture = HasTap(e);
                if (node.Text != null || node.Tappable || gesture)
                {
                    node.Depth = depth;
                    node.Element = e;
                    node.Kind = node.Kind ?? e.GetType().Name;
                    if (gesture && !node.Tappable) node.Extra += " [tap]";
                    node.Tappable |= gesture;
                    if (e is VisualElement v && !IsEnabled(v)) node.Extra += " [disabled]";
                    if (item != null) { node.Owner = item.Owner; node.Item = item.Item; node.ItemRoot = item.ItemRoot; }
                    Add(node);
                    depth++;
                }
                else node = null;
                int first = _nodes.Count;

                if (e is ListView list) ListItems(list, depth);
                else if (e is ItemsView items) Items(items, depth);
                else
                    foreach (var child in ((IElementController)e).LogicalChildren) View(child, depth, item);
                if (e is ListView || e is ItemsView) node.Text = _nodes.Skip(first).Count(n => n.IsItem) + " items";

                // A tappable container shows the texts inside it.
                if (node != null && node.Text == null && node.Tappable)
                {
                    var texts = _nodes.Skip(first).Where(n => n.Text != null && !n.IsItem).Select(n => n.Text).Take(3).ToList();
                    if (texts.Count > 0) node.Text = string.Join(" | ", texts);
                }
            }

            /// <summary>Kind, text and extra information of an element; Kind null for plain layouts.</summary>
            static Node Describe(Element e)
            {
                switch (e)
                {
                    case Label l:
                        return new Node { Kind = "Label", Text = Clean(l.FormattedText?.ToString() ?? l.Text).NullIfEmpty() };
                    case Button b:
                        return new Node { Kind = "Button", Text = Clean(b.Text).NullIfEmpty() ?? ImageName(b.ImageSource) ?? "", Tappable = true };
                    case ImageButton ib:
                        return new Node { Kind = "ImageButton", Text = ImageName(ib.Source) ?? "", Tappable = true };
                    case Entry en:
                        return Input("Entry", en, en.IsPassword ? " [password]" : "");
                    case SearchBar sb:
                        return Input("SearchBar", sb, "");
                    case Editor ed:
                        return Input("Editor", ed, "");
                    case Switch sw:
                        return new Node { Kind = "Switch", Text = sw.IsToggled ? "on" : "off", Tappable = true };
                    case CheckBox cb:
                        return new Node { Kind = "CheckBox", Text = cb.IsChecked ? "on" : "off", Tappable = true };
                    case RadioButton rb:
                        return new Node { Kind = "RadioButton", Text = $"{rb.Content} ({(rb.IsChecked ? "on" : "off")})", Tappable = true };
                    case Picker p:
                        return new Node { Kind = "Picker", Text = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? Clean(p.Items[p.SelectedIndex]) : "",
                            Extra = (string.IsNullOrEmpty(p.Title) ? "" : $" [placeholder: {p.Title}]") + $" [choices: {string.Join(" | ", p.Items)}]" };
                    case DatePicker dp:
                        // The date is always written as yyyy-MM-dd, and the picker's Format
                        // property is ignored. A real DatePicker displays its date through Format,
                        // which defaults to the short date pattern.
                        return new Node { Kind = "DatePicker", Text = dp.Date.ToString("yyyy-MM-dd") };
                    case TimePicker tp:
                        // The time is always written as hours and minutes from 00 to 23, and
                        // Format is ignored. A real TimePicker displays its time through Format,
                        // which defaults to the short time pattern.
                        return new Node { Kind = "TimePicker", Text = tp.Time.ToString(@"hh\:mm") };
                    case Stepper st:
                        return new Node { Kind = "Stepper", Text = st.Value.ToString() };
                    case Slider sl:
                        return new Node { Kind = "Slider", Text = sl.Value.ToString() };
                    case ProgressBar pb:
                        return new Node { Kind = "ProgressBar", Text = pb.Progress.ToString("0.##") };
                    case ActivityIndicator ai:
                        return new Node { Kind = "ActivityIndicator", Text = ai.IsRunning ? "running" : null };
                    case Image img:
                        return new Node { Kind = "Image", Text = ImageName(img.Source) };
                    case WebView web:
                        return new Node { Kind = "WebView", Text = web.Source is UrlWebViewSource u ? u.Url
                            : web.Source is HtmlWebViewSource h ? HtmlText(h.Html) ?? "(html)" : null };
                    case ListView lv:
                        return new Node { Kind = "ListView", Text = "" };
                    case ItemsView iv:
                        return new Node { Kind = iv.GetType().Name, Text = "" };
                }
                return Custom(e);
            }

            /// <summary>The text a WebView shows for an HTML page: its tags dropped, spaces collapsed.</summary>
            static string HtmlText(string html) =>
                Regex.Replace(Regex.Replace(html ?? "", "<[^>]*>", " "), @"\s+", " ").Trim().NullIfEmpty();

            static Node Input(string kind, InputView input, string extra) =>
                new Node { Kind = kind, Text = Clean(input.Text) ?? "",
                    Extra = (string.IsNullOrEmpty(input.Placeholder) ? "" : $" [placeholder: {input.Placeholder}]") + extra };

            /// <summary>Stand-in controls and other views: their Text, a calendar its date, a control
            /// with items (segments, chips, carousel) its selection, else their image source.</summary>
            static Node Custom(Element e)
            {
                var type = e.GetType();
                if (type.GetProperty("Text")?.GetValue(e) is string text && text.Length > 0)
                    return new Node { Kind = type.Name, Text = Clean(text) };
                if (type.GetProperty("SelectedDate") is PropertyInfo date)
                    return new Node { Kind = type.Name, Text = (date.GetValue(e) as DateTime?)?.ToString("yyyy-MM-dd") ?? "" };
                if (type.GetProperty("ItemsSource")?.GetValue(e) is IEnumerable items)
                {
                    int index = type.GetProperty("SelectedIndex")?.GetValue(e) as int? ?? -1;
                    var selected = index >= 0 ? items.Cast<object>().ElementAtOrDefault(index) : null;
                    return new Node { Kind = type.Name, Text = selected is string s ? s : selected != null ? $"#{index + 1}" : "" };
                }
                var source = type.GetProperty("Source")?.GetValue(e);
                if (source is ImageSource || source is string)
                    return new Node { Kind = type.Name, Text = ImageName(source) };
                return new Node();
            }

            void ListItems(ListView list, int depth)
            {
                if (list.HeaderElement != null) View(list.HeaderElement, depth, null);
                var cells = list.TemplatedItems;
                if (list.IsGroupingEnabled)
                {
                    for (int g = 0; g < cells.Count; g++)
                    {
                        var group = ((ITemplatedItemsList<Cell>)cells).GetGroup(g);
                        Cell(list, group.HeaderContent, null, depth, true);
                        for (int i = 0; i < group.Count; i++) Cell(list, group[i], group[i].BindingContext, depth, false);
                    }
                }
                else
                    for (int i = 0; i < cells.Count; i++) Cell(list, cells[i], cells[i].BindingContext, depth, false);
                if (list.FooterElement != null) View(list.FooterElement, depth, null);
            }

            void Cell(ListView list, Cell cell, object item, int depth, bool header)
            {
                if (cell == null) return;
                string text = cell is TextCell t ? Clean(string.IsNullOrEmpty(t.Detail) ? t.Text : t.Text + " | " + t.Detail)
                    : cell is SwitchCell s ? $"{s.Text} ({(s.On ? "on" : "off")})"
                    : cell is EntryCell en ? $"{en.Label} {en.Text}" : null;
                var node = new Node { Depth = depth, Element = cell, Kind = header ? "group" : "item", Text = text,
                    Owner = list, Item = item, ItemRoot = cell, IsItem = !header, Tappable = !header,
                    Extra = !header && Equals(list.SelectedItem, item) ? " [selected]" : null };
                Add(node);
                int first = _nodes.Count;
                if (cell is ViewCell vc && vc.View != null) View(vc.View, depth + 1, node);
                if (node.Text == null)
                    node.Text = string.Join(" | ", _nodes.Skip(first).Where(n => n.Text != null).Select(n => n.Text).Take(3));
            }

            void Items(ItemsView view, int depth)
            {
                var structured = view as StructuredItemsView;
                if (structured != null) Extra(view, structured.Header, structured.HeaderTemplate, depth);
                var cache = _itemViews.GetOrCreateValue(view);
                var seen = new HashSet<object>();
                int count = 0;
                var source = view.ItemsSource?.Cast<object>().ToList() ?? new List<object>();
                if (view is GroupableItemsView groupable && groupable.IsGrouped)
                {
                    foreach (var group in source)
                    {
                        Item(view, group, groupable.GroupHeaderTemplate, cache, seen, depth, true);
                        foreach (var item in (group as IEnumerable)?.Cast<object>() ?? Enumerable.Empty<object>())
                        {
                            Item(view, item, view.ItemTemplate, cache, seen, depth, false);
                            count++;
                        }
                    }
                }
                else
                    foreach (var item in source)
                    {
                        Item(view, item, view.ItemTemplate, cache, seen, depth, false);
                        count++;
                    }
                foreach (var gone in cache.Keys.Where(k => !(k is ExtraKey) && !seen.Contains(k)).ToList())
                {
                    view.RemoveLogicalChild(cache[gone]);
                    cache.Remove(gone);
                }
                if (count == 0) Extra(view, view.EmptyView, view.EmptyViewTemplate, depth);
                if (structured != null) Extra(view, structured.Footer, structured.FooterTemplate, depth);
            }

            void Item(ItemsView view, object item, DataTemplate template, Dictionary<object, View> cache, HashSet<object> seen,
                int depth, bool header)
            {
                if (item == null) return;
                seen.Add(item);
                if (template is DataTemplateSelector selector) template = selector.SelectTemplate(item, view);
                var node = new Node { Depth = depth, Kind = header ? "group" : "item", Owner = view, Item = item, IsItem = !header, Tappable = !header,
                    Extra = !header && Selected(view, item) ? " [selected]" : null };
                if (template == null)
                {
                    node.Text = Clean(item.ToString());
                    Add(node);
                    return;
                }
                // Every item gets its own view, built once from its template and then reused on
                // later walks. The view is kept in the cache under the item itself, so every item
                // in the source is realized and no view is recycled for another item. A real
                // CollectionView creates views only for items near the visible area and reuses
                // them as the list scrolls.
                if (!cache.TryGetValue(item, out var itemView))
                {
                    var content = template.CreateContent();
                    itemView = content as View ?? (content as ViewCell)?.View;
                    itemView.BindingContext = item;
                    view.AddLogicalChild(itemView);
                    cache[item] = itemView;
                }
                node.Element = itemView;
                node.ItemRoot = itemView;
                Add(node);
                int first = _nodes.Count;
                View(itemView, depth + 1, node);
                node.Text = string.Join(" | ", _nodes.Skip(first).Where(n => n.Text != null).Select(n => n.Text).Take(3));
            }

            static bool Selected(ItemsView view, object item) =>
                view is CarouselView carousel ? Equals(carousel.CurrentItem, item)
                : view is SelectableItemsView selectable && (selectable.SelectionMode == SelectionMode.Single ? Equals(selectable.SelectedItem, item)
                    : selectable.SelectionMode == SelectionMode.Multiple && selectable.SelectedItems.Contains(item));

            /// <summary>Header, footer or empty view of a CollectionView: a string, a view or a template.</summary>
            void Extra(ItemsView owner, object value, DataTemplate template, int depth)
            {
                if (value == null && template == null) return;
                if (template != null || !(value is View))
                {
                    if (template == null)
                    {
                        Add(new Node { Depth = depth, Kind = "Label", Text = Clean(value.ToString()) });
                        return;
                    }
                    var cache = _itemViews.GetOrCreateValue(owner);
                    var key = new ExtraKey(template, value);
                    if (!cache.TryGetValue(key, out var made))
                    {
                        made = (View)template.CreateContent();
                        made.BindingContext = value ?? owner.BindingContext;
                        owner.AddLogicalChild(made);
                        cache[key] = made;
                    }
                    value = made;
                }
                var view = (View)value;
                if (view.Parent == null) owner.AddLogicalChild(view);
                View(view, depth, null);
            }
        }

        /// <summary>Cache key of a header, footer or empty view made from a template.</summary>
        sealed class ExtraKey
        {
            readonly DataTemplate _template;
            readonly object _value;
            public ExtraKey(DataTemplate template, object value) { _template = template; _value = value; }
            public override bool Equals(object o) => o is ExtraKey k && k._template == _template && Equals(k._value, _value);
            public override int GetHashCode() => _template.GetHashCode();
        }

        static string NullIfEmpty(this string s) => string.IsNullOrEmpty(s) ? null : s;
    }
}
