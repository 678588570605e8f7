using System.Globalization;
using Galnovex.Mobile.Shared.Presentation;

namespace Galnovex.Mobile.Converters;

/// <summary>One-way converter base: ConvertBack is not supported.</summary>
public abstract class MobileOneWayConverter : IValueConverter
{
    public abstract object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);

    public virtual object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}

/// <summary>"#RRGGBB" text to a colour; transparent when it does not parse.</summary>
public sealed class HexToColorConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string hex && Color.TryParse(hex, out var c) ? c : Colors.Transparent;
}

/// <summary>"#RRGGBB" text to a soft (15 % alpha) tint of that colour.</summary>
public sealed class HexToSoftColorConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is string hex && Color.TryParse(hex, out var c) ? c.WithAlpha(0.15f) : Colors.Transparent;
}

/// <summary>Negates a bool, both ways.</summary>
public sealed class InvertedBoolConverter : IValueConverter
{
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;

    public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => value is not true;
}

/// <summary>True when the text is not empty or blank.</summary>
public sealed class StringHasValueConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        !string.IsNullOrWhiteSpace(value?.ToString());
}

/// <summary>True when the text is empty or blank.</summary>
public sealed class StringHasValueInvertedConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        string.IsNullOrWhiteSpace(value?.ToString());
}

/// <summary>Dims (opacity 0.4) a percentage that is near zero; full opacity otherwise.</summary>
public sealed class NearZeroPercentToOpacityConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Math.Abs(System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture)) < 0.5 ? 0.4 : 1.0;
}

/// <summary>Income flag to the movement's Lucide icon name.</summary>
public sealed class MovementLucideIconConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        MobileReportPresentation.MovementIcon(value is true);
}

/// <summary>A 0–1 fraction to a height of at most <see cref="MaxHeight"/>.</summary>
public sealed class FractionToHeightConverter : MobileOneWayConverter
{
    public double MaxHeight { get; set; } = 72;

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        Math.Clamp(System.Convert.ToDouble(value ?? 0d, CultureInfo.InvariantCulture), 0, 1) * MaxHeight;
}

/// <summary>Picks <see cref="TrueColor"/> or <see cref="FalseColor"/> from a bool.</summary>
public sealed class BoolToColorConverter : MobileOneWayConverter
{
    public Color TrueColor { get; set; } = Colors.Black;

    public Color FalseColor { get; set; } = Colors.Black;

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        value is true ? TrueColor : FalseColor;
}

/// <summary>True from the second wizard step on (shows the back button).</summary>
public sealed class StepGreaterThanOneConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) =>
        System.Convert.ToInt32(value ?? 0, CultureInfo.InvariantCulture) > 1;
}

/// <summary>True when a nullable id is set.</summary>
public sealed class NullableLongHasValueConverter : MobileOneWayConverter
{
    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value is long;
}

/// <summary>A colour (or "#RRGGBB" text) with its alpha set to <see cref="Alpha"/>.</summary>
public sealed class ColorAlphaConverter : MobileOneWayConverter
{
    public float Alpha { get; set; } = 1f;

    public override object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => value switch
    {
        Color c => c.WithAlpha(Alpha),
        string hex when Color.TryParse(hex, out var c) => c.WithAlpha(Alpha),
        _ => Colors.Transparent,
    };
}
