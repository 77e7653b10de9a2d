// The user's hands: each command acts on the page in view as a touch, a key or a system event would.
using System;
using System.Globalization;
using System.Linq;
using AndroidHUD;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Sydavex.Device
{
    /// <summary>
    /// Turns one command into one user action on the page in view. The first word is the verb and
    /// the rest is its argument. Targets are looked up among Ui.Items of that page, by x:Name or by
    /// the text shown. Touches on the page are refused while a dialog or a masked loader is up. A
    /// target that is missing or disabled prints a "!!" line to the screen output.
    /// </summary>
    static class Touch
    {
        static readonly string[] PageTouches = { "type", "enter", "tap", "row", "pick", "date", "check", "refresh", "scroll", "menu", "action" };

        public static void Do(string line)
        {
            var space = line.IndexOf(' ');
            var verb = space < 0 ? line : line.Substring(0, space);
            var arg = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (PageTouches.Contains(verb) && Blocked())
                return;
            var chain = Emulator.Chain();
            var page = Emulator.Visible(chain);
            var items = Ui.Items(page);
            switch (verb)
            {
                case "type":
                    var input = Match(items.Where(i => i.Element is InputView), arg, out var text);
                    if (input != null)
                        ((InputView)input.Element).Text = text;
                    break;
                case "enter":
                    // The keyboard's action key in an input: Search in a search bar, Done in an entry.
                    var field = Match(items.Where(i => i.Element is SearchBar || i.Element is Entry), arg, out _)?.Element;
                    if (field is SearchBar bar)
                        ((ISearchBarController)bar).OnSearchButtonPressed();
                    else
                        ((IEntryController)field)?.SendCompleted();
                    break;
                case "tap":
                    Tap(chain, items, arg);
                    break;
                case "row":
                    Row(items, arg);
                    break;
                case "pick":
                    // The choice is set straight on SelectedIndex, with no picker dialog shown as
                    // on a device; a picker that is marked open is then treated as closed.
                    var picker = Match(items.Where(i => i.Element is Picker), arg, out var choice);
                    if (picker != null)
                    {
                        var p = (Picker)picker.Element;
                        var index = p.Items.IndexOf(choice);
                        if (index < 0)
                            NotFound(choice);
                        else
                            p.SelectedIndex = index;
                        if (p == Emulator.OpenPicker)
                            Emulator.OpenPicker = null;
                    }
                    break;
                case "date":
                    var dateItem = Match(items.Where(i => i.Element is DatePicker), arg, out var day);
                    if (dateItem != null)
                    {
                        // The day must be written yyyy-MM-dd, as in "date Birth 2020-01-31"; the
                        // date is set directly, with no calendar dialog shown.
                        var date = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                        ((DatePicker)dateItem.Element).Date = date;
                        dateItem.Element.GetType().GetProperty("NullableDate")?.SetValue(dateItem.Element, date);
                    }
                    break;
                case "check":
                    Check(items, arg);
                    break;
                case "refresh":
                case "scroll":
                    var list = items.FirstOrDefault(i => i.Element is ListView && (arg == "" || i.Name == arg))?.Element as ListView;
                    if (list == null)
                        NotFound(arg == "" ? "list" : arg);
                    else if (verb == "refresh")
                    {
                        if (!list.IsPullToRefreshEnabled || !list.IsEnabled)
                            Say("!! not refreshable: " + (arg == "" ? "list" : arg));
                        else
                        {
                            ((IElementController)list).SetValueFromRenderer(ListView.IsRefreshingProperty, true);
                            ((IListViewController)list).SendRefreshing();
                        }
                    }
                    else
                    {
                        var rows = Ui.Rows(list);
                        if (rows.Count > 0)
                            ((IListViewController)list).SendCellAppearing(rows[rows.Count - 1].Cell);
                    }
                    break;
                case "answer":
                    Answer(arg);
                    break;
                case "action":
                    // A row's context action, as a long press on the row and a tap on the action: "action <text> <row>".
                    var action = arg.Split(' ', 2);
                    ContextAction(items, action[0], action.Length > 1 ? action[1] : "");
                    break;
                case "back":
                    Back();
                    break;
                case "menu":
                    var flyout = chain.OfType<FlyoutPage>().LastOrDefault();
                    if (flyout == null)
                        NotFound("menu");
                    else
                        flyout.IsPresented = true;
                    break;
                case "sleep":
                    Application.Current?.SendSleep();
                    break;
                case "resume":
                    Application.Current?.SendResume();
                    break;
                case "token":
                    MessagingCenter.Send<App, string>((App)Application.Current, "DeviceToken", arg);
                    break;
                case "push":
                    var json = arg;
                    long? id = null;
                    var last = arg.LastIndexOf(' ');
                    if (last > 0 && arg.TrimEnd().EndsWith("}") == false && long.TryParse(arg.Substring(last + 1), out var number))
                    {
                        json = arg.Substring(0, last).Trim();
                        id = number;
                    }
                    ((App)Application.Current).OnIncomingPayload(json, id);
                    break;
                case "open":
                    // A page of the app by type name, pushed as the page that links to it would push it; words after the
                    // name are its constructor's arguments (e.g. "open ProviderBook <personId>"; the word null passes null).
                    var words = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    var pageType = typeof(App).Assembly.GetTypes().FirstOrDefault(t => typeof(Page).IsAssignableFrom(t) && (t.FullName == words.FirstOrDefault() || t.Name == words.FirstOrDefault()));
                    var navigation = chain.OfType<NavigationPage>().LastOrDefault();
                    var opened = pageType == null || navigation == null ? null : Open(pageType, words.Skip(1).ToArray());
                    if (opened == null)
                        NotFound(arg);
                    else
                        navigation.PushAsync(opened);
                    break;
                case "setting":
                    // An app setting set as the app sets it, e.g. "setting PersonId <guid>" as choosing a patient does.
                    var setting = arg.Split(' ', 2);
                    var property = typeof(Sydavex.services.Settings).GetProperty(setting[0]);
                    if (property == null)
                        NotFound(setting[0]);
                    else
                        property.SetValue(null, Convert.ChangeType(setting.Length > 1 ? setting[1] : "", property.PropertyType, CultureInfo.InvariantCulture));
                    break;
                case "wait":
                case "screen":
                    break;
                default:
                    Say("!! unknown command: " + line);
                    break;
            }
        }

        /// <summary>The page made by the first constructor that takes these words as its arguments (optional ones may be left out).</summary>
        static Page Open(Type type, string[] args)
        {
            foreach (var constructor in type.GetConstructors())
            {
                var parameters = constructor.GetParameters();
                if (args.Length > parameters.Length || parameters.Skip(args.Length).Any(p => !p.IsOptional))
                    continue;
                object[] values;
                try
                {
                    values = parameters.Select((p, i) => i >= args.Length ? p.DefaultValue
                        : args[i] == "null" && !p.ParameterType.IsValueType ? null
                        : p.ParameterType == typeof(Guid) ? Guid.Parse(args[i])
                        : p.ParameterType.IsEnum ? Enum.Parse(p.ParameterType, args[i])
                        : Convert.ChangeType(args[i], p.ParameterType, CultureInfo.InvariantCulture)).ToArray();
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
                {
                    continue;
                }
                return (Page)constructor.Invoke(values);
            }
            return null;
        }

        /// <summary>Open dialogs and the HUD's mask keep touches off the page; a toast is waited out.</summary>
        static bool Blocked()
        {
            var hud = AndHUD.Shared;
            var until = DateTime.UtcNow.AddSeconds(3);
            // A toast shown with a mask is waited out for at most 3 s, running the loop meanwhile,
            // before the page is checked again for a dialog or loader.
            while (hud.CurrentStatus != null && hud.IsToast && hud.CurrentMask != MaskType.None && DateTime.UtcNow < until)
                Program.Loop.RunOne(20);
            if (Ui.Dialogs.Count > 0)
                Say("!! blocked by dialog: answer it first");
            else if (hud.CurrentStatus != null && hud.CurrentMask != MaskType.None)
                Say("!! blocked by loader: " + hud.CurrentStatus);
            else
                return false;
            return true;
        }

        /// <summary>The element whose name, placeholder or title starts arg (the longest such key); the rest is the value.</summary>
        static Item Match(System.Collections.Generic.IEnumerable<Item> candidates, string arg, out string rest)
        {
            Item best = null;
            string key = null;
            foreach (var item in candidates)
                foreach (var k in new[] { item.Name }.Concat(item.Texts).Where(k => !string.IsNullOrEmpty(k)))
                    if ((arg == k || arg.StartsWith(k + " ")) && (key == null || k.Length > key.Length))
                    {
                        best = item;
                        key = k;
                    }
            rest = key == null ? "" : arg.Substring(key.Length).Trim();
            if (best == null)
                NotFound(arg);
            return best;
        }

        static void Tap(System.Collections.Generic.List<Page> chain, System.Collections.Generic.List<Item> items, string target)
        {
            var toolbar = Emulator.ToolbarItems(chain).FirstOrDefault(t => t.Text == target || t.Text?.Equals(target, StringComparison.OrdinalIgnoreCase) == true);
            var item = items.FirstOrDefault(i => i.Is(target) && Tappable(i.Element) != null)
                ?? items.FirstOrDefault(i => i.Texts.Any(t => t.Equals(target, StringComparison.OrdinalIgnoreCase)) && Tappable(i.Element) != null);
            if (item != null)
            {
                var element = Tappable(item.Element);
                if (element is VisualElement visual && !visual.IsEnabled)
                    Say("!! disabled: " + target);
                else if (element is IButtonController button)
                    button.SendClicked();
                else
                    foreach (var gesture in ((View)element).GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesture.SendTapped((View)element);
                return;
            }
            if (toolbar != null)
            {
                if (((IMenuItemController)toolbar).IsEnabled)
                    ((IMenuItemController)toolbar).Activate();
                else
                    Say("!! disabled: " + target);
                return;
            }
            foreach (var web in items.Where(i => i.Element is WebView))
            {
                var control = (Emulator.RendererOf(web.Element) as WebViewRenderer)?.Control;
                var link = control?.Links().FirstOrDefault(l => l.Key == target || l.Value == target);
                if (link?.Value != null)
                {
                    control.ClickLink(link.Value.Value);
                    return;
                }
            }
            NotFound(target);
        }

        /// <summary>The element itself or its nearest ancestor that takes a tap: a button or one with a tap gesture.</summary>
        static Element Tappable(Element element)
        {
            for (var e = element; e != null && !(e is Page) && !(e is Cell); e = e.Parent)
                if (e is IButtonController || e is View v && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                    return e;
            return null;
        }

        static void Row(System.Collections.Generic.List<Item> items, string arg)
        {
            var lists = items.Where(i => i.Element is ListView).ToList();
            var named = lists.FirstOrDefault(i => i.Name != null && (arg == i.Name || arg.StartsWith(i.Name + " ")));
            if (named != null)
            {
                arg = arg.Substring(named.Name.Length).Trim();
                lists = new System.Collections.Generic.List<Item> { named };
            }
            foreach (var listItem in lists)
            {
                var list = (ListView)listItem.Element;
                var rows = Ui.Rows(list);
                var lines = listItem.Extra.Where(x => x != null && x.StartsWith("\n  row ")).ToList();
                // A number is taken as the row index. Otherwise the row is the first one whose " |
                // " separated texts hold the argument exactly, and failing that the first one
                // whose line contains it, ignoring case.
                int index = int.TryParse(arg, out var n) ? n : lines.FindIndex(l => l.Substring(l.IndexOf(':') + 2).Split(" | ").Contains(arg));
                if (index < 0)
                    index = lines.FindIndex(l => l.Contains(arg, StringComparison.OrdinalIgnoreCase));
                if (index < 0 || index >= rows.Count)
                    continue;
                if (!list.IsEnabled)
                {
                    Say("!! disabled: list");
                    return;
                }
                var row = rows[index];
                if (row.Group < 0)
                    ((IListViewController)list).NotifyRowTapped(index, row.Cell);
                else
                    ((IListViewController)list).NotifyRowTapped(row.Group, row.InGroup, row.Cell);
                return;
            }
            NotFound("row " + arg);
        }

        static void ContextAction(System.Collections.Generic.List<Item> items, string text, string arg)
        {
            foreach (var listItem in items.Where(i => i.Element is ListView))
            {
                var rows = Ui.Rows((ListView)listItem.Element);
                var lines = listItem.Extra.Where(x => x != null && x.StartsWith("\n  row ")).ToList();
                var index = int.TryParse(arg, out var n) ? n : lines.FindIndex(l => l.Contains(arg, StringComparison.OrdinalIgnoreCase));
                var menu = index >= 0 && index < rows.Count ? rows[index].Cell.ContextActions.FirstOrDefault(m => m.Text == text) : null;
                if (menu != null)
                {
                    ((IMenuItemController)menu).Activate();
                    return;
                }
            }
            NotFound("action " + text + " " + arg);
        }

        static void Check(System.Collections.Generic.List<Item> items, string arg)
        {
            Item target;
            var checks = items.Where(i => i.Element is Switch || i.Element is CheckBox || i.Kind == "Check").ToList();
            if (arg == "")
                target = checks.Count == 1 ? checks[0] : null;
            else
            {
                target = checks.FirstOrDefault(i => i.Name == arg);
                // Otherwise the box that follows the label with that text.
                var label = items.FindIndex(i => i.Texts.Contains(arg));
                if (target == null && label >= 0)
                    target = items.Skip(label + 1).FirstOrDefault(i => checks.Contains(i));
            }
            if (target == null)
                NotFound(arg == "" ? "check box" : arg);
            else if (target.Element is Switch toggle)
                toggle.IsToggled = !toggle.IsToggled;
            else if (target.Element is CheckBox box)
                box.IsChecked = !box.IsChecked;
            else if (target.Element is View view && view.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                foreach (var gesture in view.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    gesture.SendTapped(view);
            else
            {
                var property = Ui.Checkable(target.Element);
                property.SetValue(target.Element, !(property.GetValue(target.Element) as bool? == true));
            }
        }

        static void Answer(string button)
        {
            var dialog = Ui.Dialogs.LastOrDefault();
            if (dialog is AlertArguments alert && (button == alert.Accept || button == alert.Cancel))
            {
                Ui.Dialogs.Remove(dialog);
                alert.SetResult(button == alert.Accept);
            }
            else if (dialog is ActionSheetArguments sheet && (sheet.Buttons.Contains(button) || button == sheet.Cancel || button == sheet.Destruction))
            {
                Ui.Dialogs.Remove(dialog);
                sheet.SetResult(button);
            }
            else
                NotFound(dialog == null ? "dialog" : "button " + button);
        }

        static void Back()
        {
            var dialog = Ui.Dialogs.LastOrDefault();
            if (dialog != null)
            {
                // Back cancels a dialog.
                Ui.Dialogs.Remove(dialog);
                if (dialog is AlertArguments alert)
                    alert.SetResult(false);
                else
                    ((ActionSheetArguments)dialog).SetResult(((ActionSheetArguments)dialog).Cancel);
                return;
            }
            var root = Application.Current?.MainPage;
            var menu = Emulator.Chain().OfType<FlyoutPage>().LastOrDefault(f => f.IsPresented);
            if (menu != null)
            {
                // Back closes an open menu first.
                menu.IsPresented = false;
                return;
            }
            if (root == null)
                return;
            var modals = root.Navigation.ModalStack;
            if (modals.Count > 0)
            {
                if (!modals[modals.Count - 1].SendBackButtonPressed())
                    root.Navigation.PopModalAsync();
            }
            else if (!root.SendBackButtonPressed())
            {
                // Nothing took Back: the activity closes and the app goes to the background.
                Say("!! back: the app went to the background");
                Application.Current.SendSleep();
            }
        }

        static void NotFound(string what)
        {
            Say("!! not found: " + what);
        }

        public static void Say(string line)
        {
            Program.Out.WriteLine(line);
        }
    }
}
