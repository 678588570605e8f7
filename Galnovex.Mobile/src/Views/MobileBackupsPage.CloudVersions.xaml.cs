/*
 * Builds the backup page's cloud-version cards in code and turns a tap on one into a restore
 * modal. Each card's tap gesture passes its bound item to OnCloudVersionTapped. That handler reads
 * the item's Title by reflection and navigates through Shell to the "AddCloudBdModal" route with a
 * parameter dictionary. Every colour and style comes from LookupResource, which checks page
 * resources before application resources. Each time the page appears, the version label's
 * timestamp is refreshed and _vm.Backups is handed to PageBehavior.LoadBackups.
 */
using Galnovex.Mobile.Controls;
using Galnovex.Mobile.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using System.Collections.Generic;

namespace Galnovex.Mobile.Views;

/// <summary>
/// Gestão de cópias de segurança.
/// </summary>
public partial class MobileBackupsPage : ContentPage
{
    public MobileBackupsPage()
    {
        // InitializeComponent creates the XAML-named elements, so it must run before VersionLabel
        // is touched.
        InitializeComponent();
        VersionLabel.Text = $"0.0.000 \u00b7 Updated {DateTime.Now:HH:mm}";
    }

    /// <summary>
    /// e.Parameter carries the card's bound item, which comes from the CommandParameter binding to
    /// "." set in CreateCloudVersionTemplate.
    /// </summary>
    private async void OnCloudVersionTapped(object? sender, TappedEventArgs e)
    {
        // Without a bound item there is no backup to restore, so no navigation happens.
        if (e.Parameter is null) return;

        try
        {
            // Converts the screen width from pixels to device-independent units. For example, 1080
            // / 2.625 = 411.43, and the int cast truncates this to 411.
            var widthReq = (int)(DeviceDisplay.MainDisplayInfo.Width / DeviceDisplay.MainDisplayInfo.Density);
            // The true argument animates the navigation. The dictionary goes to the route as
            // navigation parameters. Title is read by reflection, so any item type with a Title
            // property works. A missing property or a null value sends "Unknown".
            await Shell.Current.GoToAsync("AddCloudBdModal",
                true,
                new Dictionary<string, object>
                {
                    ["WidthRequest"]           = widthReq,
                    ["HeightRequest"]          = 400,
                    ["ModalTitle"]             = "Restore Cloud Backup",
                    ["ModalSubtitle"]          = "Download and restore this backup to your current database.",
                    ["ConfirmButtonText"]      = "Restore",
                    ["ConfirmButtonColor"]     = "#2CA3D1",
                    ["ConfirmButtonTextColor"] = "#FFFFFF",
                    ["BackupVersionName"]      = e.Parameter.GetType().GetProperty("Title")?.GetValue(e.Parameter)?.ToString() ?? "Unknown"
                });
        }
        catch { }
    }

    /// <summary>
    /// This runs on every appearance, not just the first, so the timestamp tracks when the page was
    /// last shown.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        VersionLabel.Text = $"0.0.000 \u00b7 Updated {DateTime.Now:HH:mm}";
        // The label is refreshed before the backups are handed over.
        PageBehavior.LoadBackups(_vm.Backups);
    }

    /// <summary>
    /// Cartão de uma versão na nuvem: ícone, título, subtítulo, tamanho e seta.
    /// Tocar no cartão passa o próprio item a <see cref="OnCloudVersionTapped"/>.
    /// </summary>
    private DataTemplate CreateCloudVersionTemplate() => new(() =>
    {
        // If the "MobileCard" resource is absent or not a Style, the as cast yields null and the
        // card keeps its default style.
        var card = new Border
        {
            Style = LookupResource("MobileCard") as Style,
            Padding = new Thickness(12),
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(14) }
        };

        // Each card gets its own recognizer, all wired to the same handler.
        var tap = new TapGestureRecognizer();
        tap.Tapped += OnCloudVersionTapped;
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, new Binding("."));
        card.GestureRecognizers.Add(tap);

        // The columns hold the icon, the texts (Star takes the remaining width), the size and the
        // chevron.
        var grid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            },
            ColumnSpacing = 10
        };

        // No column is set, so the icon box sits in column 0.
        var iconBox = new Border
        {
            WidthRequest = 36,
            HeightRequest = 36,
            BackgroundColor = LookupResource("GreenSoft") as Color,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
            VerticalOptions = LayoutOptions.Center
        };

        var fileIcon = new MobileLucideIcon
        {
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center
        };
        fileIcon.SetValue(MobileLucideIcon.IconProperty, "file-text");
        fileIcon.SetValue(MobileLucideIcon.SizeProperty, 16d);
        // The raw resource object is passed without a cast, unlike the labels, which cast to
        // Color.
        fileIcon.SetValue(MobileLucideIcon.ColorProperty, LookupResource("GalnovexTeal"));
        iconBox.Content = fileIcon;
        grid.Children.Add(iconBox);

        var texts = new VerticalStackLayout
        {
            Spacing = 2,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(texts, 1);

        var titleLabel = new Label
        {
            FontSize = 13,
            FontAttributes = FontAttributes.Bold,
            TextColor = LookupResource("Ink") as Color,
            LineBreakMode = LineBreakMode.TailTruncation,
            MaxLines = 1
        };
        // This is the same Title property that OnCloudVersionTapped reads by reflection when the
        // card is tapped.
        titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
        texts.Children.Add(titleLabel);

        var subtitleLabel = new Label
        {
            FontSize = 11,
            TextColor = LookupResource("InkMuted") as Color,
            LineBreakMode = LineBreakMode.TailTruncation
        };
        subtitleLabel.SetBinding(Label.TextProperty, new Binding("Subtitle"));
        texts.Children.Add(subtitleLabel);

        texts.Children.Add(new Label
        {
            Text = "Toca para restaurar",
            FontSize = 11,
            TextColor = LookupResource("GalnovexBrand") as Color
        });
        grid.Children.Add(texts);

        var sizeLabel = new Label
        {
            FontSize = 12,
            FontAttributes = FontAttributes.Bold,
            TextColor = LookupResource("Ink") as Color,
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.End
        };
        // The size text is right-aligned in column 2, next to the chevron in column 3.
        Grid.SetColumn(sizeLabel, 2);
        sizeLabel.SetBinding(Label.TextProperty, new Binding("SizeLabel"));
        grid.Children.Add(sizeLabel);

        var chevron = new MobileLucideIcon
        {
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(chevron, 3);
        chevron.SetValue(MobileLucideIcon.IconProperty, "chevron-right");
        chevron.SetValue(MobileLucideIcon.SizeProperty, 16d);
        chevron.SetValue(MobileLucideIcon.ColorProperty, LookupResource("Gray400"));
        grid.Children.Add(chevron);

        card.Content = grid;
        return card;
    });

    /// <summary>
    /// Page resources are searched first, so a page key overrides an application key of the same
    /// name. Null is returned when neither has it, and the as casts then leave those properties
    /// unset.
    /// </summary>
    private object? LookupResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;
        if (Application.Current is not null && Application.Current.Resources.TryGetValue(key, out value))
            return value;
        return null;
    }
}
