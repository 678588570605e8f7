namespace Galnovex.Application.Icons;

/// <summary>Vector parts of Lucide icons by name. No geometry ships with this build, so every icon is blank.</summary>
public static class GalnovexLucideGeometry
{
    /// <summary>Kind of drawing primitive.</summary>
    public enum PartKind
    {
        Path,
        Circle,
        Rect,
        Line,
    }

    /// <summary>One primitive on the 24×24 grid; unused coordinates stay 0 and Data is used by paths only.</summary>
    public readonly record struct Part(
        PartKind Kind,
        string Data = "",
        double X = 0,
        double Y = 0,
        double R = 0,
        double W = 0,
        double H = 0,
        double Rx = 0,
        double X2 = 0,
        double Y2 = 0);

    /// <summary>Parts of the named icon; empty (a blank placeholder) for every name.</summary>
    public static IReadOnlyList<Part> PartsFor(string? name) => [];
}
