/*
 * A dropdown menu control that shows a title and a list of action items, opened and closed by
 * toggling its own visibility. A tap finds its item from the gesture parameter or a binding
 * context, hides the menu, raises ItemSelected, then awaits the item's action if one is set.
 */
using Galnovex.Mobile.Shared.Models;

namespace Galnovex.Mobile.Controls;

public partial class MobileDropdownMenuView : ContentView
{
    public static readonly BindableProperty TitleProperty =
        BindableProperty.Create(
            nameof(Title),
            typeof(string),
            typeof(MobileDropdownMenuView),
            defaultValue: string.Empty);

    public static readonly BindableProperty ItemsProperty =
        BindableProperty.Create(
            nameof(Items),
            typeof(IReadOnlyList<MobileMenuActionItem>),
            typeof(MobileDropdownMenuView),
            defaultValue: Array.Empty<MobileMenuActionItem>());

    public MobileDropdownMenuView()
    {
        InitializeComponent();
    }

    public event EventHandler? ItemSelected;

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public IReadOnlyList<MobileMenuActionItem> Items
    {
        get => (IReadOnlyList<MobileMenuActionItem>)GetValue(ItemsProperty);
        set => SetValue(ItemsProperty, value);
    }

    public void Show()
    {
        IsVisible = true;
    }

    public void Hide()
    {
        IsVisible = false;
    }

    private async void OnItemTapped(object? sender, TappedEventArgs e)
    {
        // The gesture parameter wins, and binding contexts are searched only when it carries no
        // item.
        var item = e.Parameter as MobileMenuActionItem ?? ResolveItem(sender);
        if (item == null)
        {
            return;
        }

        // The menu closes and listeners are notified before the action runs, even when the action
        // takes a long time.
        Hide();
        ItemSelected?.Invoke(this, EventArgs.Empty);

        if (item.ExecuteAsync != null)
        {
            await item.ExecuteAsync().ConfigureAwait(true);
        }
    }

    private static MobileMenuActionItem? ResolveItem(object? sender)
    {
        // This check covers senders that are bindable but are not Elements.
        if (sender is BindableObject bindable && bindable.BindingContext is MobileMenuActionItem bindableItem)
        {
            return bindableItem;
        }

        if (sender is not Element element)
        {
            return null;
        }

        Element? current = element;
        // Climbs the parent chain so a tap on a nested child finds the item on an ancestor, and
        // yields null once it passes the root.
        while (current != null)
        {
            if (current.BindingContext is MobileMenuActionItem item)
            {
                return item;
            }

            current = current.Parent;
        }

        return null;
    }
}
