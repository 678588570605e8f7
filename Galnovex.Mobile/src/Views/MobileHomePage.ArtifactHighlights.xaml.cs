/*
 * Builds the home tab on its first load by creating a view model, awaiting its data, then filling
 * a highlights list from each ByType entry's properties read through reflection. Load errors go to
 * debug output and highlight errors are ignored, so the page stays shown without highlights.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.Services;
using Galnovex.Mobile.ViewModels;
using System.Diagnostics;

namespace Galnovex.Mobile.Views;

public partial class MobileHomePage : ContentView, IMobileTab
{
    public MobileHomePage()
    {
        InitializeComponent();
        Loaded += OnLoaded;
    }

    private async void OnLoaded(object? sender, EventArgs e)
    {
        // Unsubscribing first makes this setup run only once, even if the view is loaded again.
        Loaded -= OnLoaded;
        var vm = new HomePageViewModel();
        BindingContext = vm;

        try
        {
            await vm.LoadAsync();
            PopulateHighlights(vm);
            ScanButton.CornerRadius = MobileTheme.RadiusMedium;
        }
        catch (Exception ex)
        {
            Debug.WriteLine($"MobileHomePage load error: {ex}");
        }
    }

    private void PopulateHighlights(HomePageViewModel vm)
    {
        try
        {
            // Title falls back from Title to Name to "Collection"; Kind is the first artifact's
            // type name minus "ViewModel"; only six entries are kept. An exception inside ToArray
            // leaves ItemsSource unchanged.
            HighlightsCollection.ItemsSource = vm.ByType.Select(c => new HomeHighlightItem
            {
                Title = TryGetName(c, "Title") ?? TryGetName(c, "Name") ?? "Collection",
                Subtitle = $"{TryGetArtifactCount(c)} item(s)",
                Kind = (c.GetType().GetProperty("Artifacts")?.GetValue(c) as System.Collections.IEnumerable)?.Cast<object>().FirstOrDefault()?.GetType().Name.Replace("ViewModel", "")
            }).Take(6).ToArray();
        }
        catch { }
    }

    private static string? TryGetName(object obj, string prop)
    {
        var t = obj.GetType();
        var prop1 = t.GetProperty(prop);
        if (prop1 != null)
            return prop1.GetValue(obj)?.ToString();
        return null;
    }

    /// <summary>
    /// Counts comma-separated pieces of the Artifacts value's string form, so "a,b" gives 2, and a
    /// missing or blank value gives 0.
    /// </summary>
    private static int TryGetArtifactCount(object obj)
    {
        var artifacts = TryGetName(obj, "Artifacts");
        if (string.IsNullOrWhiteSpace(artifacts)) return 0;
        return artifacts.Split(',').Length;
    }
}
