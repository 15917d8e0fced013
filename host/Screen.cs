// The host's part of a phone, off a device: it shows the current page as text and delivers the user's
// input to the views as a touch screen and keyboard would (tap, type, pick, back). Alerts, action sheets
// and prompts that the app raises are shown on the screen and answered by the next input.
using System.Collections;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls.Internals;

namespace SafetyInspection.Host
{
    public class Screen
    {
        readonly Dictionary<(object, object), View> _Rows = new();
        readonly List<(string Text, Action Act)> _Targets = new();
        readonly List<(string Name, object Field)> _Fields = new();
        Dialog _Dialog;
        readonly HashSet<(WebView, string)> _Loaded = new();
        readonly Dictionary<ImageSource, string> _Images = new();
        static readonly HttpClient Web = new();
        string _LastLabel;
        string _Row;
        readonly Dictionary<(string, string), int> _RowImages = new();

        class Dialog
        {
            public string Text;
            public string[] Buttons;
            public Action<string> Answer;
        }

        public Window Window { get; set; }

        /// <summary>
        /// Keyed services MAUI asks the window's services for to show alerts, action sheets and prompts.
        /// </summary>
        public void AddDialogServices(IServiceCollection services)
        {
            services.AddKeyedSingleton<Func<Page, AlertArguments, Task<bool>>>("Microsoft.Maui.Controls.DisplayAlert", (sp, key) => (page, a) =>
            {
                var buttons = new[] { a.Accept, a.Cancel }.Where(b => b != null).ToArray();
                Show(new Dialog { Text = $"{a.Title}\n{a.Message}", Buttons = buttons, Answer = b => a.SetResult(b == a.Accept && a.Accept != null) });
                return a.Result.Task;
            });
            services.AddKeyedSingleton<Func<Page, ActionSheetArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayActionSheet", (sp, key) => (page, a) =>
            {
                var buttons = a.Buttons.Concat(new[] { a.Destruction, a.Cancel }).Where(b => b != null).ToArray();
                Show(new Dialog { Text = a.Title, Buttons = buttons, Answer = b => a.SetResult(b) });
                return a.Result.Task;
            });
            services.AddKeyedSingleton<Func<Page, PromptArguments, Task<string>>>("Microsoft.Maui.Controls.DisplayPrompt", (sp, key) => (page, a) =>
            {
                Show(new Dialog { Text = $"{a.Title}\n{a.Message}", Buttons = new[] { a.Accept, a.Cancel }, Answer = b => a.SetResult(b == a.Cancel ? null : b) });
                return a.Result.Task;
            });
        }

        void Show(Dialog dialog) => _Dialog = dialog;

        public Page CurrentPage
        {
            get
            {
                // A popup (RGPopup) is drawn over the app's page.
                if (RGPopup.Maui.Services.PopupNavigation.Instance.PopupStack is { Count: > 0 } popups)
                    return popups[^1];
                var page = Window.Page;
                if (page?.Navigation.ModalStack.Count > 0)
                    page = page.Navigation.ModalStack[^1];
                if (page is Shell shell)
                {
                    // A phone's shell renderer creates the page of the shown content when it shows it.
                    if (shell.CurrentPage == null && shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                        content.GetOrCreateContent();
                    page = shell.CurrentPage ?? page;
                }
                if (page is NavigationPage navigation)
                    page = navigation.CurrentPage;
                if (page?.Navigation.NavigationStack.Count > 1 && page.Navigation.NavigationStack[^1] is Page top && !(Window.Page is Shell))
                    page = top;
                if (page is TabbedPage tabbed && tabbed.CurrentPage != null)
                    page = tabbed.CurrentPage;
                return page;
            }
        }

        /// <summary>The screen as text: the page's title, tabs, toolbar, its visible views and an open dialog.</summary>
        public string Render()
        {
            _Targets.Clear();
            _Fields.Clear();
            _RowImages.Clear();
            _LastLabel = null;
            var text = new StringBuilder();
            var page = CurrentPage;
            text.AppendLine($"=== {page?.Title} ===");
            if (Window.Page is Shell shell)
            {
                var tabs = shell.CurrentItem?.Items.Where(s => s.IsVisible).ToList();
                if (tabs?.Count > 1)
                {
                    text.AppendLine("tabs: " + string.Join(" | ", tabs.Select(s => s == shell.CurrentItem.CurrentItem ? $"*{s.Title}*" : s.Title)));
                    foreach (var tab in tabs)
                        Target(tab.Title, () => shell.CurrentItem.CurrentItem = tab);
                }
                var flyout = shell.Items.Where(i => i.FlyoutItemIsVisible && !string.IsNullOrEmpty(i.Title) && i.FlyoutDisplayOptions != FlyoutDisplayOptions.AsMultipleItems && i.GetType().Name != "MenuShellItem");
                var menu = flyout.Select(i => (i.Title, (Action)(() => shell.CurrentItem = i))).ToList();
                foreach (var item in shell.Items.Where(i => i.GetType().Name == "MenuShellItem"))
                {
                    var menuItem = (MenuItem)item.GetType().GetProperty("MenuItem").GetValue(item);
                    menu.Add((item.Title, () => ((IMenuItemController)menuItem).Activate()));
                }
                if (menu.Count > 0)
                    text.AppendLine("menu: " + string.Join(" | ", menu.Select(m => m.Item1)));
                foreach (var (title, act) in menu)
                    Target(title, act);
            }
            if (page != null)
            {
                foreach (var item in page.ToolbarItems)
                {
                    text.AppendLine($"[toolbar {item.Text}]");
                    Target(item.Text, () => ((IMenuItemController)item).Activate());
                }
                Walk(page, text, 0);
            }
            if (_Dialog != null)
            {
                text.AppendLine("--- dialog ---");
                text.AppendLine(_Dialog.Text.Trim());
                text.AppendLine(string.Join(" ", _Dialog.Buttons.Where(b => b != null).Select(b => $"[{b}]")));
            }
            return text.ToString();
        }

        void Target(string text, Action act)
        {
            if (!string.IsNullOrWhiteSpace(text))
                _Targets.Add((text.Trim(), act));
        }

        void Walk(Element element, StringBuilder text, int depth)
        {
            if (element is VisualElement visual && !visual.IsVisible)
                return;
            var pad = new string(' ', depth);
            switch (element)
            {
                case Label label:
                    var value = TextOf(label);
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        text.AppendLine(pad + value.Trim());
                        _LastLabel = value.Trim();
                        AddTaps(label, value);
                    }
                    return;
                case Button button:
                    text.AppendLine($"{pad}[button {button.Text}]");
                    Target(button.Text, () => button.SendClicked());
                    return;
                case ImageButton imageButton:
                    var name = Numbered(imageButton.Source is FileImageSource file ? Path.GetFileNameWithoutExtension(file.File) : "image");
                    text.AppendLine($"{pad}[imagebutton {name}]");
                    Action click = () => ((IButtonController)imageButton).SendClicked();
                    Target(name, click);
                    // Also named with the field it follows, e.g. "Company downbutton", or the label before it
                    // ("Category: downbutton"), where several share a name.
                    if (_Fields.Count > 0)
                        Target($"{_Fields[^1].Name} {name}", click);
                    if (_LastLabel != null)
                        Target($"{_LastLabel} {name}", click);
                    return;
                case Image image when image.GestureRecognizers.Count > 0 || image.Source is StreamImageSource || image.Source is FileImageSource:
                    // An image is named by its file (a tappable one in a list row also by the row: "name (row text)"),
                    // or, when its picture comes from a stream, by the size the phone read.
                    var icon = image.Source is FileImageSource iconFile ? Numbered(Path.GetFileNameWithoutExtension(iconFile.File)) : image.Source is StreamImageSource stream ? Read(stream) : "image";
                    text.AppendLine($"{pad}[image {icon}]");
                    AddTaps(image, _Row == null ? icon : $"{icon} ({_Row})");
                    return;
                case WebView web:
                    // A phone's web view loads its address once it is shown.
                    var address = (web.Source as UrlWebViewSource)?.Url;
                    if (address != null && _Loaded.Add((web, address)))
                        _ = Task.Run(() => Web.GetAsync(address));
                    text.AppendLine($"{pad}[web {address}]");
                    return;
                case GraphicsView drawing:
                    Field(null, drawing);
                    text.AppendLine($"{pad}[drawing {_Fields[^1].Name}]");
                    return;
                case Entry entry:
                    Field(entry.Placeholder, entry);
                    text.AppendLine($"{pad}[entry {_Fields[^1].Name}: {(entry.IsPassword && !string.IsNullOrEmpty(entry.Text) ? "****" : entry.Text)}]");
                    return;
                case Editor editor:
                    Field(editor.Placeholder, editor);
                    text.AppendLine($"{pad}[editor {_Fields[^1].Name}: {editor.Text}]");
                    return;
                case SearchBar search:
                    text.AppendLine($"{pad}[search {search.Placeholder}: {search.Text}]");
                    Field(search.Placeholder, search);
                    return;
                case Picker picker:
                    var choices = picker.ItemsSource?.Cast<object>().Select(o => picker.ItemDisplayBinding == null ? o?.ToString() : Display(picker, o)).ToList() ?? picker.Items.ToList();
                    text.AppendLine($"{pad}[picker {picker.Title}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < choices.Count ? choices[picker.SelectedIndex] : "")}] ({string.Join(", ", choices)})");
                    Field(picker.Title, picker);
                    return;
                case CheckBox checkBox:
                    text.AppendLine($"{pad}[{(checkBox.IsChecked ? "x" : " ")}]");
                    // Named by the label beside it (the one after it in its row, else the one before it); a tap on
                    // that name toggles it as a finger on the box does, through its IsChecked (CheckedChanged, binding).
                    var beside = ((IVisualTreeElement)checkBox.Parent)?.GetVisualChildren().OfType<Element>().ToList() ?? new();
                    var named = beside.SkipWhile(e => e != checkBox).Skip(1).OfType<Label>().FirstOrDefault() ?? beside.TakeWhile(e => e != checkBox).OfType<Label>().LastOrDefault();
                    Target(named != null ? TextOf(named) : _LastLabel, () => checkBox.IsChecked = !checkBox.IsChecked);
                    return;
                case Switch toggle:
                    text.AppendLine($"{pad}[switch {(toggle.IsToggled ? "on" : "off")}]");
                    return;
                case DatePicker date:
                    Field(null, date);
                    text.AppendLine($"{pad}[date {_Fields[^1].Name}: {date.Date:yyyy-MM-dd}]");
                    return;
                case TimePicker time:
                    Field(null, time);
                    text.AppendLine($"{pad}[time {_Fields[^1].Name}: {time.Time:hh\\:mm}]");
                    return;
                case ListView list:
                    WalkListView(list, text, depth);
                    return;
                case ItemsView items:
                    WalkItemsView(items, text, depth);
                    return;
            }
            if (element is View view)
                AddTaps(view, RowText(view));
            var rows = element is Layout && BindableLayout.GetItemsSource(element) != null;
            foreach (var child in ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>())
            {
                if (rows) _Row = RowText(child);
                Walk(child, text, depth + (element is Layout ? 0 : 1));
            }
            if (rows) _Row = null;
        }

        /// <summary>Images and image buttons of the same file in one row (or outside rows) are told apart: "name", "name#2", ...</summary>
        string Numbered(string name)
        {
            var seen = _RowImages[(_Row, name)] = _RowImages.GetValueOrDefault((_Row, name)) + 1;
            return seen > 1 ? name + "#" + seen : name;
        }

        /// <summary>A phone reads an image's stream when it shows the image: its size, or that it could not be read.</summary>
        string Read(StreamImageSource source)
        {
            if (!_Images.TryGetValue(source, out var shown))
            {
                try { using var read = source.Stream(CancellationToken.None).Result; var bytes = new MemoryStream(); read.CopyTo(bytes); shown = $"{bytes.Length} bytes"; }
                catch { shown = "unreadable"; }
                _Images[source] = shown;
            }
            return shown;
        }

        static bool Takes(object field, string value) => field switch
        {
            TimePicker => TimeSpan.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out _),
            DatePicker => DateTime.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out _) && !TimeSpan.TryParse(value, System.Globalization.CultureInfo.InvariantCulture, out _),
            _ => field is not InputView,
        };

        static string Display(Picker picker, object item)
        {
            var probe = new Label { BindingContext = item };
            // A binding instance can be applied once only, so each probe gets its own copy.
            probe.SetBinding(Label.TextProperty, picker.ItemDisplayBinding is Binding b ? new Binding(b.Path, b.Mode, b.Converter, b.ConverterParameter, b.StringFormat) : picker.ItemDisplayBinding);
            return probe.Text;
        }

        /// <summary>A field is named by its placeholder or title, else by the label shown before it.</summary>
        void Field(string name, object field)
        {
            if (string.IsNullOrWhiteSpace(name))
                name = _LastLabel ?? $"#{_Fields.Count + 1}";
            _Fields.Add((name.Trim(), field));
        }

        void AddTaps(View view, string text)
        {
            foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>())
                Target(text, () => typeof(TapGestureRecognizer).GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(tap, new object[] { view, null }));
        }

        static string TextOf(Label label) => label.FormattedText?.ToString() ?? label.Text;

        static string RowText(Element element)
        {
            var parts = new List<string>();
            void Collect(Element e)
            {
                if (e is VisualElement v && !v.IsVisible) return;
                if (e is Label l && !string.IsNullOrWhiteSpace(TextOf(l))) parts.Add(TextOf(l).Trim());
                else if (e is Button b && !string.IsNullOrWhiteSpace(b.Text)) parts.Add(b.Text);
                foreach (var c in ((IVisualTreeElement)e).GetVisualChildren().OfType<Element>()) Collect(c);
            }
            Collect(element);
            return string.Join(" ", parts);
        }

        /// <summary>A list row's views give its taps; of their texts only the images show, under the row's line.</summary>
        void WalkRow(View view, string row, StringBuilder text, int depth)
        {
            var inner = new StringBuilder();
            _Row = row;
            Walk(view, inner, depth);
            _Row = null;
            foreach (var line in inner.ToString().Split(Environment.NewLine).Where(l => l.TrimStart().StartsWith("[image ")))
                text.AppendLine(line);
        }

        void WalkListView(ListView list, StringBuilder text, int depth)
        {
            var templated = list.TemplatedItems;
            for (int i = 0; i < templated.Count; i++)
            {
                var cell = templated[i];
                var index = i;
                var row = cell is TextCell t ? $"{t.Text} {t.Detail}".Trim() : cell is ViewCell v && v.View != null ? RowText(v.View) : cell.BindingContext?.ToString();
                text.AppendLine($"{new string(' ', depth)}- {row}");
                Target(row, () => list.NotifyRowTapped(index, cell));
                if (cell is ViewCell viewCell && viewCell.View != null)
                    WalkRow(viewCell.View, row, text, depth + 2);
            }
        }

        void WalkItemsView(ItemsView items, StringBuilder text, int depth)
        {
            if (items.ItemsSource == null)
                return;
            foreach (var item in items.ItemsSource)
            {
                if (!_Rows.TryGetValue((items, item), out var view))
                {
                    var template = items.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(item, items) : items.ItemTemplate;
                    var content = template?.CreateContent();
                    view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
                    view.BindingContext = item;
                    view.Parent = items;
                    _Rows[(items, item)] = view;
                }
                var row = RowText(view);
                text.AppendLine($"{new string(' ', depth)}- {row}");
                if (items is SelectableItemsView selectable && selectable.SelectionMode != SelectionMode.None)
                    Target(row, () => selectable.SelectedItem = item);
                WalkRow(view, row, text, depth + 2);
            }
        }

        /// <summary>Delivers one line of input; returns an error text when nothing on the screen fits it.</summary>
        public async Task<string> Input(string line)
        {
            Render();
            line = line.Trim();
            var verb = line.Split(' ', 2)[0].ToLowerInvariant();
            var rest = line.Length > verb.Length ? line.Substring(verb.Length).Trim() : "";
            if (_Dialog != null && verb == "tap")
            {
                var button = _Dialog.Buttons.FirstOrDefault(b => string.Equals(b, rest, StringComparison.OrdinalIgnoreCase));
                if (button == null) return $"the dialog has no button '{rest}'";
                var dialog = _Dialog;
                _Dialog = null;
                dialog.Answer(button);
                return null;
            }
            if (_Dialog != null && verb == "type")
            {
                var dialog = _Dialog;
                _Dialog = null;
                dialog.Answer(rest.Contains('=') ? rest.Substring(rest.IndexOf('=') + 1).Trim() : rest);
                return null;
            }
            switch (verb)
            {
                case "tap":
                    // "<text>#<n>": the n-th of several things on the screen with that text.
                    var nth = System.Text.RegularExpressions.Regex.Match(rest, @"^(.+)#(\d+)$");
                    if (nth.Success && _Targets.Where(t => string.Equals(t.Text, nth.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(int.Parse(nth.Groups[2].Value) - 1) is { Act: not null } picked)
                    {
                        picked.Act();
                        return null;
                    }
                    var target = _Targets.FirstOrDefault(t => string.Equals(t.Text, rest, StringComparison.OrdinalIgnoreCase));
                    if (target.Act == null)
                        target = _Targets.FirstOrDefault(t => t.Text.Contains(rest, StringComparison.OrdinalIgnoreCase));
                    if (target.Act == null) return $"nothing to tap is named '{rest}'";
                    target.Act();
                    return null;
                case "wait":
                    // The user waits, as the app finishes what it does in the background.
                    await Task.Delay(TimeSpan.FromSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture)));
                    return null;
                case "type":
                case "pick":
                case "draw":
                    var split = rest.IndexOf('=');
                    if (split < 0) return $"write: {verb} <field> = <value>";
                    var name = rest.Substring(0, split).Trim();
                    var value = rest.Substring(split + 1).Trim();
                    // A pick goes to a field that takes its value (a date picker a date, a time picker a time) where one has that name.
                    // "<field>#<n>": the n-th of several fields with that name.
                    var nthField = System.Text.RegularExpressions.Regex.Match(name, @"^(.+)#(\d+)$");
                    object Find(IEnumerable<(string Name, object Field)> fields) => (nthField.Success ? fields.Where(f => string.Equals(f.Name, nthField.Groups[1].Value, StringComparison.OrdinalIgnoreCase)).ElementAtOrDefault(int.Parse(nthField.Groups[2].Value) - 1).Field : null)
                        ?? fields.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase)).Field
                        ?? fields.FirstOrDefault(f => f.Name.Contains(name, StringComparison.OrdinalIgnoreCase)).Field;
                    var field = Find(_Fields.Where(f => verb == "type" || Takes(f.Field, value))) ?? Find(_Fields);
                    switch (field)
                    {
                        case Entry entry:
                            entry.Focus();
                            entry.Text = value;
                            entry.SendCompleted();
                            return null;
                        case InputView input:
                            input.Text = value;
                            return null;
                        case GraphicsView drawing when verb == "draw":
                            // One stroke, as a finger gives it: down at the first point, moved through the rest, up at the last.
                            var points = value.Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split(','))
                                .Select(p => new PointF(float.Parse(p[0], System.Globalization.CultureInfo.InvariantCulture), float.Parse(p[1], System.Globalization.CultureInfo.InvariantCulture))).ToArray();
                            if (points.Length == 0) return $"write: draw <field> = x1,y1 x2,y2 ...";
                            IGraphicsView touch = drawing;
                            touch.StartInteraction(new[] { points[0] });
                            foreach (var point in points.Skip(1))
                                touch.DragInteraction(new[] { point });
                            touch.EndInteraction(new[] { points[^1] }, true);
                            return null;
                        case Picker picker:
                            var items = picker.ItemsSource?.Cast<object>().Select(o => picker.ItemDisplayBinding == null ? o?.ToString() : Display(picker, o)).ToList() ?? picker.Items.ToList();
                            var index = items.FindIndex(i => string.Equals(i, value, StringComparison.OrdinalIgnoreCase));
                            if (index < 0) return $"'{name}' has no item '{value}'";
                            picker.SelectedIndex = index;
                            return null;
                        case DatePicker date when Takes(date, value):
                            date.Date = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            return null;
                        case TimePicker time when Takes(time, value):
                            time.Time = TimeSpan.Parse(value, System.Globalization.CultureInfo.InvariantCulture);
                            return null;
                    }
                    return $"no field is named '{name}'";
                case "back":
                    var page = CurrentPage;
                    if (Window.Page is Shell shell)
                    {
                        if (!page.SendBackButtonPressed() && !shell.SendBackButtonPressed())
                        {
                            if (shell.Navigation.ModalStack.Count > 0) await shell.Navigation.PopModalAsync();
                            else if (shell.Navigation.NavigationStack.Count > 1) await shell.GoToAsync("..");
                        }
                    }
                    else if (!page.SendBackButtonPressed() && page.Navigation.NavigationStack.Count > 1)
                        await page.Navigation.PopAsync();
                    return null;
            }
            return $"unknown input '{verb}': tap <text>, type <field> = <text>, pick <field> = <item>, draw <field> = x1,y1 x2,y2 ..., wait <seconds>, back";
        }
    }
}
