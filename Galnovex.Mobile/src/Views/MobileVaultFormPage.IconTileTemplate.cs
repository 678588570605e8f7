/*
 * Builds one tile for each bound item: a rounded Border whose stroke and background colours come
 * from the item's StrokeHex and Tint strings through the HexToColor converter, holding a centred
 * 20-unit MobileLucideIcon bound to the item's Icon. Tapping the tile runs SelectIconCommand from
 * the enclosing MobileVaultFormPage's binding context and passes the tapped item.
 */
#pragma warning disable
namespace Galnovex.Mobile.Views
{
public partial class MobileVaultFormPage:Microsoft.Maui.Controls.ContentPage
{
private sealed class IconTileTemplate
{
internal object LoadDataTemplate()
{
var __that = new Microsoft.Maui.Controls.Border();
var __gr0 = new Microsoft.Maui.Controls.TapGestureRecognizer();
// If the resource is absent, FindResource returns null, so both colour bindings get no converter.
var __hexToColor = (Microsoft.Maui.Controls.IValueConverter)FindResource("HexToColor");
__that.SetBinding(Microsoft.Maui.Controls.Border.StrokeProperty, new Microsoft.Maui.Controls.Binding("StrokeHex", converter: __hexToColor));
__that.SetValue(Microsoft.Maui.Controls.Border.StrokeThicknessProperty, 1.5d);
__that.SetBinding(Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, new Microsoft.Maui.Controls.Binding("Tint", converter: __hexToColor));
__that.SetValue(Microsoft.Maui.Controls.Border.PaddingProperty, new Microsoft.Maui.Thickness(10d));
__that.SetValue(Microsoft.Maui.Controls.VisualElement.HeightRequestProperty, 52d);
__that.SetValue(Microsoft.Maui.Controls.Border.StrokeShapeProperty, new Microsoft.Maui.Controls.Shapes.RoundRectangle(){CornerRadius=new Microsoft.Maui.CornerRadius(12d, 12d, 12d, 12d)});
// The tile's binding context is the item, so the command is reached by walking up to the ancestor
// page and reading its BindingContext.
var __rootSource = new Microsoft.Maui.Controls.RelativeBindingSource(Microsoft.Maui.Controls.RelativeBindingSourceMode.FindAncestor, typeof(MobileVaultFormPage));
__gr0.SetBinding(Microsoft.Maui.Controls.TapGestureRecognizer.CommandProperty, new Microsoft.Maui.Controls.Binding("BindingContext.SelectIconCommand", source: __rootSource));
// "." binds the parameter to the tile's own binding context, which is the item.
__gr0.SetBinding(Microsoft.Maui.Controls.TapGestureRecognizer.CommandParameterProperty, new Microsoft.Maui.Controls.Binding("."));
__that.GestureRecognizers.Add(__gr0);
Galnovex.Mobile.Controls.MobileLucideIcon __half8; 
__half8 = new Galnovex.Mobile.Controls.MobileLucideIcon();
__half8.SetBinding(Galnovex.Mobile.Controls.MobileLucideIcon.IconProperty, new Microsoft.Maui.Controls.Binding("Icon"));
__half8.SetValue(Galnovex.Mobile.Controls.MobileLucideIcon.SizeProperty, 20d);
__half8.SetValue(Galnovex.Mobile.Controls.MobileLucideIcon.ColorProperty, FindResource("GalnovexBrand"));
__half8.SetValue(Microsoft.Maui.Controls.View.HorizontalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.Center);
__half8.SetValue(Microsoft.Maui.Controls.View.VerticalOptionsProperty, Microsoft.Maui.Controls.LayoutOptions.Center);
__that.SetValue(Microsoft.Maui.Controls.Border.ContentProperty, __half8);
return __that;
}

/// <summary>
/// Looks only in Application.Current's resources and returns null when there is no current
/// application or the key is not found.
/// </summary>
private static object FindResource(string key)
{
var app = Microsoft.Maui.Controls.Application.Current;
if (app != null && app.Resources.TryGetValue(key, out var value))
{
return value;
}
return null;
}
}
}
}
