using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace Galnovex.Host;

/// <summary>
/// The screen, touch and keyboard: prints the shown page as numbered lines and carries out
/// <c>tap</c>, <c>type</c>, <c>pick</c>, <c>toggle</c>, <c>back</c> and <c>answer</c> on them.
/// Every member runs on the UI thread.
/// </summary>
public sealed class Screen(AppHost host, TextWriter output)
{
    /// <summary>
    /// The method is non-public and looked up by name once. If it is missing, the type fails to
    /// initialize.
    /// </summary>
    private static readonly MethodInfo SendTapped = typeof(TapGestureRecognizer)
        .GetMethod("SendTapped", BindingFlags.Instance | BindingFlags.NonPublic)!;

    /// <summary>
    /// A weak table lets the made item views go away with their CollectionView.
    /// </summary>
    private readonly ConditionalWeakTable<ItemsView, Dictionary<object, View>> _itemViews = new();
    private List<Item> _items = [];
    private Page? _printed;

    /// <summary>The page the user sees: the top modal, then down through navigation and shell pages.</summary>
    public Page? ShownPage()
    {
        var page = host.Window.Page;
        if (page?.Navigation.ModalStack.LastOrDefault() is { } modal)
        {
            page = modal;
        }

        // Descends through containers to the innermost page. The reference check stops at a
        // container that reports itself as its current page.
        while (page switch { NavigationPage n => n.CurrentPage, Shell s => s.CurrentPage, FlyoutPage f => f.Detail, TabbedPage t => t.CurrentPage, _ => null } is { } inner
            && !ReferenceEquals(inner, page))
        {
            page = inner;
        }

        return page;
    }

    /// <summary>Prints the shown page (type, title, then its numbered items) and returns the text.</summary>
    public string Print()
    {
        var page = ShownPage();
        _printed = page;
        // Item numbers given to Execute always refer to the last printed list.
        _items = [];
        var text = new StringWriter();
        text.WriteLine(page is null ? "== (no page)" : $"== {page.GetType().Name}{Quote(page.Title)}");
        if (page is not null)
        {
            foreach (var tool in page.ToolbarItems)
            {
                // Toolbar items are numbered before the page content.
                _items.Add(new Item(tool, $"toolbar: {tool.Text}", () => ((IMenuElement)tool).Clicked()));
            }

            Walk(page, null);
        }

        for (var i = 0; i < _items.Count; i++)
        {
            text.WriteLine($"{i + 1,3}. {_items[i].Line}");
        }

        output.Write(text.ToString());
        return text.ToString();
    }

    /// <summary>Prints the page if it is not the one printed last (and no dialog waits).</summary>
    public void PrintIfPageChanged()
    {
        if (!host.Dialogs.IsOpen && !ReferenceEquals(ShownPage(), _printed))
        {
            Print();
        }
    }

    /// <summary>Carries out one input line. Returns an error to print, or null.</summary>
    public string? Execute(string line)
    {
        // At most three parts are taken, so the text after "type N" keeps its inner spaces.
        var parts = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
        var verb = parts.Length > 0 ? parts[0] : "";
        if (verb == "answer")
        {
            // Drops the six letters of "answer" from the trimmed line, so the answer keeps its
            // spacing.
            return host.Dialogs.Answer(line.Trim()[6..].Trim(), out var error) ? null : error;
        }

        // An empty line is still allowed while a dialog is open and does nothing.
        if (verb.Length > 0 && host.Dialogs.IsOpen)
        {
            return "a dialog is open: answer it first";
        }

        if (verb is "" or "back")
        {
            // The phone's back button: the top modal or page handles it, else it pops.
            return verb == "back" && !((IWindow)host.Window).BackButtonClicked()
                ? "nothing to go back to (the phone would leave the app)"
                : null;
        }

        if (verb is not ("tap" or "type" or "pick" or "toggle"))
        {
            return "inputs: tap N | type N text | pick N i | toggle N | back | answer i | answer text";
        }

        // Items are numbered from 1.
        if (parts.Length < 2 || !int.TryParse(parts[1], out var n) || n < 1 || n > _items.Count)
        {
            return $"no item {(parts.Length > 1 ? parts[1] : "")} on the screen";
        }

        var item = _items[n - 1];
        if (item.Element is VisualElement { IsEnabled: false })
        {
            return $"{n} is disabled";
        }

        var arg = parts.Length > 2 ? parts[2] : "";
        switch (verb, item.Element)
        {
            // Only buttons, toolbar items and views with a tap gesture carry a tap action.
            case ("tap", _) when item.Tap is not null:
                item.Tap();
                return null;
            case ("type", InputView input):
                input.Text = arg;
                return null;
            // The date is parsed in the invariant culture, so yyyy-MM-dd, as printed, always
            // works.
            case ("type", DatePicker date) when DateTime.TryParse(arg, CultureInfo.InvariantCulture, out var day):
                date.Date = day;
                return null;
            // Picker choices are numbered from 1, as printed, and map to SelectedIndex i − 1.
            case ("pick", Picker picker) when int.TryParse(arg, out var i) && i >= 1 && i <= picker.Items.Count:
                picker.SelectedIndex = i - 1;
                return null;
            case ("toggle", Switch s):
                s.IsToggled = !s.IsToggled;
                return null;
            case ("toggle", CheckBox c):
                c.IsChecked = !c.IsChecked;
                return null;
            default:
                return $"cannot {verb} {n}: {item.Line}";
        }
    }

    private void Walk(Element element, Item? tappable)
    {
        // A hidden element and everything inside it are skipped.
        if (element is VisualElement { IsVisible: false })
        {
            return;
        }

        var disabled = element is VisualElement { IsEnabled: false } ? " (disabled)" : "";
        // Only the outermost gesture view becomes an item. Gestures nested inside it are not
        // numbered separately. Inputs, pickers and buttons keep their own lines.
        if (tappable is null && element is View view and not (InputView or Picker or Button)
            && view.GestureRecognizers.OfType<TapGestureRecognizer>().FirstOrDefault() is { } gesture)
        {
            // A view with a tap gesture is one item, named by the labels inside it.
            tappable = new Item(view, "tap", () => SendTapped.Invoke(gesture, [view, null]));
            _items.Add(tappable);
            // The children are visited before naming, so the labels inside have already been
            // collected.
            Visit(element, tappable, disabled);
            tappable.Name(Describe(view) + disabled);
            return;
        }

        Visit(element, tappable, disabled);
    }

    private void Visit(Element element, Item? tappable, string disabled)
    {
        string? line = element switch
        {
            Label => null,
            Entry { IsPassword: true } e => $"entry{Quote(e.Placeholder)}: {new string('•', e.Text?.Length ?? 0)}",
            Entry or SearchBar => $"entry{Quote(((InputView)element).Placeholder)}: {OneLine(((InputView)element).Text)}",
            Editor e => $"editor{Quote(e.Placeholder)}: {OneLine(e.Text)}",
            Picker p => $"picker{Quote(p.Title)}: {(p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "")}"
                + $"  [{string.Join(" | ", p.Items.Select((s, i) => $"{i + 1} {s}"))}]",
            DatePicker d => $"date: {d.Date:yyyy-MM-dd}",
            Switch s => $"switch: {(s.IsToggled ? "on" : "off")}",
            CheckBox c => $"checkbox: {(c.IsChecked ? "on" : "off")}",
            Button b => $"button: {OneLine(b.Text)}",
            _ => null,
        };
        if (line is not null)
        {
            _items.Add(new Item(element, line + disabled, element is Button b ? () => Click(b) : null));
        }
        else if (element is Label label)
        {
            var text = OneLine(label.FormattedText?.ToString() ?? label.Text);
            if (tappable is not null)
            {
                // Labels inside a tappable view only contribute its name, not lines of their own.
                tappable.Texts.Add(text);
            }
            else if (text.Length > 0)
            {
                // Empty labels outside a tappable view get no line.
                _items.Add(new Item(label, $"label: {text}"));
            }
        }
        else
        {
            // The children are snapshotted because ItemViews adds and removes logical children
            // while they are being enumerated.
            var children = element is ItemsView list ? ItemViews(list) : ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>();
            foreach (var child in children.ToList())
            {
                Walk(child, tappable);
            }
        }
    }

    /// <summary>
    /// A CollectionView makes its item views on the platform; here they are made from the item
    /// template, bound to the item and kept while the item stays in the list.
    /// </summary>
    private IEnumerable<View> ItemViews(ItemsView list)
    {
        // Reference equality gives two value-equal items separate views.
        var views = _itemViews.GetValue(list, _ => new Dictionary<object, View>(ReferenceEqualityComparer.Instance));
        // A repeated item reference gets one view and is listed once.
        var entries = (list.ItemsSource as IEnumerable ?? Array.Empty<object>()).OfType<object>().Distinct(ReferenceEqualityComparer.Instance).ToList();
        // Views whose item left the source are detached and forgotten, so a returning item gets a
        // fresh view.
        foreach (var gone in views.Keys.Except(entries, ReferenceEqualityComparer.Instance).ToList())
        {
            list.RemoveLogicalChild(views[gone]);
            views.Remove(gone);
        }

        foreach (var entry in entries)
        {
            if (!views.TryGetValue(entry, out var view))
            {
                var template = list.ItemTemplate is DataTemplateSelector selector ? selector.SelectTemplate(entry, list) : list.ItemTemplate;
                // Without a template, or when the template makes no View, the item's own text is
                // shown as a label.
                views[entry] = view = template?.CreateContent() as View ?? new Label { Text = entry.ToString() };
                view.BindingContext = entry;
                list.AddLogicalChild(view);
            }

            yield return view;
        }
    }

    private static void Click(IButton button)
    {
        // Raised in the order a real press gives, so handlers for any of the three run.
        button.Pressed();
        button.Clicked();
        button.Released();
    }

    /// <summary>A tappable view without text is named by its description, its image or its type.</summary>
    private static string Describe(View view)
    {
        var image = view as Image ?? ((IVisualTreeElement)view).GetVisualChildren().OfType<Image>().FirstOrDefault();
        // A semantic description wins, then the image file name, then the type name.
        return SemanticProperties.GetDescription(view) is { Length: > 0 } description ? $"[{description}]"
            : image?.Source is FileImageSource file ? $"[{file.File}]"
            : $"[{view.GetType().Name}]";
    }

    private static string Quote(string? text) => string.IsNullOrEmpty(text) ? "" : $" \"{OneLine(text)}\"";

    /// <summary>
    /// Each line is trimmed and empty lines are dropped. For example, "a\n\n b " becomes "a / b".
    /// </summary>
    private static string OneLine(string? text) =>
        string.Join(" / ", (text ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

    /// <summary>One numbered line; a tappable item collects the texts of the labels inside it.</summary>
    private sealed class Item(Element element, string line, Action? tap = null)
    {
        public Element Element { get; } = element;

        public string Line { get; private set; } = line;

        public Action? Tap { get; } = tap;

        public List<string> Texts { get; } = [];

        /// <summary>
        /// Called once, after the children have been visited. Empty label texts are ignored, and
        /// the fallback is used only when no text remains.
        /// </summary>
        public void Name(string fallback)
        {
            var texts = string.Join(" ", Texts.Where(t => t.Length > 0));
            Line = $"{Line}: {(texts.Length > 0 ? texts : fallback)}";
        }
    }
}
