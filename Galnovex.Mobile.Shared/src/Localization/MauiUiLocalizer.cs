/*
 * Refreshes MAUI UI text when the app culture changes, without restarting. Bind runs a page's
 * apply callback on Loaded and keeps it subscribed to UiLocaleChanged only while the element is
 * loaded. The Set helpers ignore null controls. ApplyTaggedStrings walks the visual tree and
 * translates controls whose AutomationId is a key.
 */
using Galnovex.Application.Events;
using Galnovex.Application.Localization;

namespace Galnovex.Mobile.Shared.Localization;

/// <summary>
/// Actualización de textos UI al cambiar <see cref="GalnovexLocale.Culture"/> sin reiniciar la app.
/// </summary>
public static class MauiUiLocalizer
{
    public static void Bind(Page page, Action apply) =>
        Bind((VisualElement)page, apply);

    public static void Bind(VisualElement element, Action apply)
    {
        // Subscribing on Loaded and unsubscribing on Unloaded means the static event only reaches
        // elements that are on screen. The local function is a single delegate instance, so the -=
        // removes the same handler that += added.
        element.Loaded += (_, _) =>
        {
            apply();
            UiLocaleChanged.Raised += OnLocaleChanged;
        };
        element.Unloaded += (_, _) => UiLocaleChanged.Raised -= OnLocaleChanged;

        // Apply touches UI controls, so it is queued on the main thread instead of running on the
        // raising thread.
        void OnLocaleChanged(object? sender, EventArgs e) =>
            MainThread.BeginInvokeOnMainThread(apply);
    }

    public static void SetText(Label label, string value)
    {
        if (label != null)
        {
            label.Text = value;
        }
    }

    public static void SetText(Button button, string value)
    {
        if (button != null)
        {
            button.Text = value;
        }
    }

    public static void SetPlaceholder(Entry entry, string value)
    {
        if (entry != null)
        {
            entry.Placeholder = value;
        }
    }

    public static void SetPlaceholder(SearchBar searchBar, string value)
    {
        if (searchBar != null)
        {
            searchBar.Placeholder = value;
        }
    }

    public static void SetTitle(ContentPage page, string value)
    {
        if (page != null)
        {
            page.Title = value;
        }
    }

    /// <summary>Traduce elementos con <c>AutomationId</c> registrado en <see cref="MobileUiStrings"/>.</summary>
    public static void ApplyTaggedStrings(VisualElement root)
    {
        // Elements with an empty or whitespace AutomationId are skipped.
        Walk(root, element =>
        {
            var key = element.AutomationId;
            if (string.IsNullOrWhiteSpace(key))
                return;

            // Only Label, Button and SearchBar are handled, and any other tagged element is left
            // unchanged. The control's current text, or an empty string if it is null, is passed
            // to GalnovexLocale.T with the key.
            switch (element)
            {
                case Label label:
                    label.Text = GalnovexLocale.T(key, label.Text ?? "");
                    break;
                case Button button:
                    button.Text = GalnovexLocale.T(key, button.Text ?? "");
                    break;
                case SearchBar searchBar:
                    searchBar.Placeholder = GalnovexLocale.T(key, searchBar.Placeholder ?? "");
                    break;
            }
        });
    }

    /// <summary>
    /// Visits depth-first, each parent before its children. A child that is not a VisualElement is
    /// skipped together with its whole subtree.
    /// </summary>
    private static void Walk(VisualElement element, Action<VisualElement> visit)
    {
        visit(element);
        if (element is not IVisualTreeElement tree)
            return;

        foreach (var child in tree.GetVisualChildren())
        {
            if (child is VisualElement visual)
                Walk(visual, visit);
        }
    }
}
