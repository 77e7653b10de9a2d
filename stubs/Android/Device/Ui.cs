// Reads the page in view the way a user sees it: the elements shown (named by their x:Name) with their values,
// list rows, the web view, open dialogs, the HUD and toasts; Screen prints it as text between "== screen" and "== end".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using AndroidHUD;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;
using AWebView = Android.Webkit.WebView;

namespace Sydavex.Device
{
    /// <summary>
    /// Flattens the page in view into Item records by walking its logical tree. Each shown element
    /// gets a kind, its name (the page field holding it, else StyleId), its value and the texts a
    /// command may match it by. List rows become lines in the list's Extra. Touch looks its targets
    /// up in these same items, so changing kinds, texts or the row line format changes which
    /// commands match. Screen prints the items that are not in a row, then the dialogs, the loader,
    /// and only the toasts and opened addresses not printed before.
    /// </summary>
    sealed class Item
    {
        public Element Element;
        public string Kind, Name, Value;
        public List<string> Texts = new List<string>();
        public int Row = -1;
        public List<string> Extra = new List<string>();

        public bool Is(string key)
        {
            return key == Name || Texts.Contains(key);
        }
    }

    static class Ui
    {
        public static readonly List<object> Dialogs = new List<object>();
        static int _toastsShown, _urisShown;

        public static List<Item> Items(Page page)
        {
            var items = new List<Item>();
            if (page == null)
                return items;
            var names = new Dictionary<Element, string>();
            for (var t = page.GetType(); t != null && t != typeof(Page); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    if (typeof(Element).IsAssignableFrom(f.FieldType) && f.GetValue(page) is Element el && !names.ContainsKey(el))
                        names[el] = f.Name;
            foreach (var toolbar in page.ToolbarItems)
                if (!names.ContainsKey(toolbar))
                    names[toolbar] = null;
            Walk(page is ContentPage content ? content.Content : page, names, items, -1);
            return items;
        }

        static void Walk(Element e, Dictionary<Element, string> names, List<Item> items, int row)
        {
            // Invisible elements are left out, except the picker marked open, which is shown as a
            // user would see it.
            if (e == null || e is VisualElement v && !v.IsVisible && e != Emulator.OpenPicker)
                return;
            names.TryGetValue(e, out var name);
            name = name ?? e.StyleId;
            Item Add(string kind, string value)
            {
                var item = new Item { Element = e, Kind = kind, Name = name, Value = value, Row = row };
                if (!string.IsNullOrEmpty(value))
                    item.Texts.Add(value);
                items.Add(item);
                return item;
            }
            var tappable = e is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any();
            switch (e)
            {
                case Label label:
                    var text = label.FormattedText?.ToString() ?? label.Text;
                    if (!string.IsNullOrEmpty(text) || name != null)
                        Add(tappable ? "Tap" : "Label", text);
                    return;
                case Button button:
                    Add("Button", button.Text).Extra.Add(button.IsEnabled ? null : "disabled");
                    return;
                case ImageButton imageButton:
                    Add("ImageButton", (imageButton.Source as FileImageSource)?.File).Extra.Add(imageButton.IsEnabled ? null : "disabled");
                    return;
                case InputView input:
                    var placeholder = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                    var value = (input as Entry)?.IsPassword == true ? new string('*', input.Text?.Length ?? 0) : input.Text;
                    var entry = Add(input is Entry ? "Entry" : input is Editor ? "Editor" : input is SearchBar ? "SearchBar" : "Input", value ?? "");
                    entry.Texts.Clear();
                    if (!string.IsNullOrEmpty(placeholder))
                    {
                        entry.Texts.Add(placeholder);
                        entry.Extra.Add("placeholder=" + placeholder);
                    }
                    return;
                case Picker picker:
                    var pick = Add("Picker", picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "");
                    pick.Texts.Clear();
                    if (!string.IsNullOrEmpty(picker.Title))
                    {
                        pick.Texts.Add(picker.Title);
                        pick.Extra.Add("title=" + picker.Title);
                    }
                    pick.Extra.Add("items=" + string.Join(";", picker.Items));
                    return;
                case DatePicker date:
                    Add("DatePicker", date.Date.ToString("yyyy-MM-dd"));
                    return;
                case Switch toggle:
                    Add("Switch", toggle.IsToggled ? "on" : "off");
                    return;
                case CheckBox check:
                    Add("CheckBox", check.IsChecked ? "on" : "off");
                    return;
                case Sydavex.MediaPlayer.VideoPlayer video:
                    // The player the app hands a video address to.
                    Add("Video", video.Source ?? "");
                    return;
                case ActivityIndicator busy:
                    if (busy.IsRunning)
                        Add("Busy", "running");
                    return;
                case WebView web:
                    var control = (Emulator.RendererOf(web) as WebViewRenderer)?.Control;
                    var page = Add("Web", control?.Url ?? (web.Source as UrlWebViewSource)?.Url ?? "");
                    page.Texts.Clear();
                    page.Extra.Add("title=" + control?.Title);
                    if (control != null)
                        foreach (var link in control.Links())
                            page.Extra.Add("\n  link: " + link.Key + " -> " + link.Value);
                    return;
                case ListView list:
                    // A header view shows above the rows.
                    if (list.Header is View header)
                        Walk(header, names, items, row);
                    var rows = Rows(list);
                    var listItem = Add("List", rows.Count + " rows");
                    listItem.Texts.Clear();
                    if (list.IsRefreshing)
                        listItem.Extra.Add("refreshing");
                    for (int i = 0; i < rows.Count; i++)
                    {
                        if (rows[i].Group >= 0 && rows[i].InGroup == 0)
                            listItem.Extra.Add("\n  group " + rows[i].Group + ": " + GroupTitle(list, rows[i].Group));
                        var texts = new List<string>();
                        if (rows[i].Cell is TextCell cell)
                            texts.AddRange(new[] { cell.Text, cell.Detail }.Where(s => !string.IsNullOrEmpty(s)));
                        else if (rows[i].Cell is ViewCell viewCell)
                        {
                            var inner = new List<Item>();
                            Walk(viewCell.View, names, inner, i);
                            texts.AddRange(inner.SelectMany(x => x.Kind == "Entry" || x.Kind == "Picker" ? new List<string> { x.Value } : x.Texts).Where(s => !string.IsNullOrEmpty(s)));
                            // Controls in ungrouped view-cell rows are added to the page's items,
                            // with Row set so that Screen does not print them twice. Controls in
                            // grouped rows are only read as row text and cannot be targeted.
                            if (rows[i].Group < 0)
                                items.AddRange(inner.Where(x => x.Kind != "Label"));
                        }
                        if (rows[i].Cell.HasContextActions)
                            texts.Add("actions=" + string.Join(",", rows[i].Cell.ContextActions.Select(m => m.Text)));
                        listItem.Extra.Add("\n  row " + i + ": " + string.Join(" | ", texts));
                    }
                    return;
            }
            var checkedProperty = Checkable(e);
            if (checkedProperty != null)
            {
                Add("Check", checkedProperty.GetValue(e) as bool? == true ? "on" : "off").Texts.Clear();
                return;
            }
            if (tappable && e is Image image)
            {
                // A tappable image is known by its picture.
                Add("Tap", (image.Source as FileImageSource)?.File);
                return;
            }
            if (tappable)
            {
                var inner = new List<Item>();
                foreach (var child in ((IElementController)e).LogicalChildren)
                    Walk(child, names, inner, row);
                var tap = Add("Tap", string.Join(" | ", inner.SelectMany(x => x.Texts)));
                tap.Texts = inner.SelectMany(x => x.Texts).ToList();
                items.AddRange(inner.Where(x => x.Kind != "Label" && x.Kind != "Tap"));
                return;
            }
            if (e is View && !(e is Layout) && e.GetType().GetProperty("Text")?.GetValue(e) is string custom && custom.Length > 0)
                Add(e.GetType().Name, custom);
            foreach (var child in ((IElementController)e).LogicalChildren)
                Walk(child, names, items, row);
        }

        /// <summary>A group's header as its header template shows it (the group's text without one).</summary>
        static string GroupTitle(ListView list, int g)
        {
            var group = list.ItemsSource.Cast<object>().ElementAt(g);
            if (!(list.GroupHeaderTemplate?.CreateContent() is ViewCell header))
                return group?.ToString();
            header.BindingContext = group;
            var inner = new List<Item>();
            Walk(header.View, new Dictionary<Element, string>(), inner, 0);
            return string.Join(" | ", inner.SelectMany(x => x.Texts));
        }

        public static PropertyInfo Checkable(Element e)
        {
            var p = e.GetType().GetProperty("Checked") ?? e.GetType().GetProperty("IsChecked");
            return p != null && (p.PropertyType == typeof(bool) || p.PropertyType == typeof(bool?)) && p.CanWrite ? p : null;
        }

        public sealed class RowInfo
        {
            public object Data;
            public Cell Cell;
            public int Group = -1, InGroup;
        }

        public static List<RowInfo> Rows(ListView list)
        {
            var rows = new List<RowInfo>();
            var source = list.ItemsSource;
            if (source == null)
                return rows;
            if (!list.IsGroupingEnabled)
            {
                var templated = ((ITemplatedItemsView<Cell>)list).TemplatedItems;
                for (int i = 0; i < templated.Count; i++)
                    rows.Add(new RowInfo { Data = templated[i].BindingContext, Cell = templated[i], InGroup = i });
                return rows;
            }
            int g = 0;
            foreach (var group in source)
            {
                int n = 0;
                foreach (var data in (group as IEnumerable) ?? new object[0])
                {
                    var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(data, list) : list.ItemTemplate;
                    // With grouping on, each call builds a new cell from the template for every
                    // item. The list's own templated cells are used only when grouping is off.
                    var cell = template?.CreateContent() as Cell ?? new TextCell { Text = data?.ToString() };
                    cell.BindingContext = data;
                    rows.Add(new RowInfo { Data = data, Cell = cell, Group = g, InGroup = n++ });
                }
                g++;
            }
            return rows;
        }

        public static string Esc(string s)
        {
            return (s ?? "").Replace("\r\n", "\\n").Replace("\n", "\\n");
        }

        public static string Screen()
        {
            var sb = new StringBuilder("== screen\n");
            var chain = Emulator.Chain();
            var page = Emulator.Visible(chain);
            if (page == null)
                sb.Append("page: (none)\n");
            else
            {
                sb.Append("page: " + page.GetType().Name + " | title=" + Esc(page.Title) + "\n");
                sb.Append("stack: " + string.Join(" > ", chain.Select(p => p.GetType().Name)) + "\n");
                var toolbar = Emulator.ToolbarItems(chain);
                for (int i = 0; i < toolbar.Count; i++)
                {
                    var icon = Emulator.MenuItem(i)?.Icon;
                    sb.Append("toolbar: " + Esc(toolbar[i].Text) + (icon != null ? " | " + icon : "") + "\n");
                }
                foreach (var item in Items(page).Where(i => i.Row < 0))
                {
                    sb.Append(item.Kind + (item.Name != null ? "#" + item.Name : "") + ": " + Esc(item.Value));
                    foreach (var extra in item.Extra.Where(x => x != null))
                        sb.Append(extra.StartsWith("\n") ? "\n" + Esc(extra.Substring(1)) : " | " + Esc(extra));
                    sb.Append("\n");
                }
            }
            foreach (var dialog in Dialogs)
            {
                if (dialog is AlertArguments alert)
                    sb.Append("alert: " + Esc(alert.Title) + " | " + Esc(alert.Message) + " | buttons=" + string.Join(",", new[] { alert.Accept, alert.Cancel }.Where(b => b != null).Select(Esc)) + "\n");
                else if (dialog is ActionSheetArguments sheet)
                    sb.Append("sheet: " + Esc(sheet.Title) + " | buttons=" + string.Join(",", sheet.Buttons.Concat(new[] { sheet.Destruction, sheet.Cancel }).Where(b => b != null).Select(Esc)) + "\n");
            }
            var hud = AndHUD.Shared;
            sb.Append("loader: " + (hud.CurrentStatus != null && !hud.IsToast ? "on " + Esc(hud.CurrentStatus) : "off") + "\n");
            // Only toasts that arrived since the last screen are printed: after 3 toasts then 5,
            // the second screen prints the 4th and 5th.
            foreach (var toast in hud.Toasts.Skip(_toastsShown))
                sb.Append("toast: " + Esc(toast) + "\n");
            _toastsShown = hud.Toasts.Count;
            foreach (var uri in Forms.OpenedUris.Skip(_urisShown))
                sb.Append("opened: " + uri + "\n");
            _urisShown = Forms.OpenedUris.Count;
            return sb.Append("== end").ToString();
        }
    }
}
