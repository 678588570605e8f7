/*
 * Converts named icon geometry from the shared application layer into mobile part records.
 * PartsFor fetches the parts for a name and passes each one through Map. Map copies the fields
 * that the part's kind uses into a single MobileLucidePart, which carries a kind tag and leaves
 * unused fields at zero or empty.
 */
using Galnovex.Application.Icons;

namespace Galnovex.Mobile.Shared.Icons;

public static class MobileLucideCatalog
{
    /// <summary>
    /// A new list is built on each call, and the parts keep the order in which the geometry source
    /// returns them.
    /// </summary>
    public static IReadOnlyList<MobileLucidePart> PartsFor(string name) =>
        GalnovexLucideGeometry.PartsFor(name).Select(Map).ToList();

    private static MobileLucidePart Map(GalnovexLucideGeometry.Part p)
    {
        // Any kind outside the four handled ones becomes a circle at (12, 12) with radius 10
        // instead of throwing.
        return p.Kind switch
        {
            GalnovexLucideGeometry.PartKind.Path => MobileLucidePart.Path(p.Data),
            GalnovexLucideGeometry.PartKind.Circle => MobileLucidePart.Circle(p.X, p.Y, p.R),
            GalnovexLucideGeometry.PartKind.Rect => MobileLucidePart.Rect(p.X, p.Y, p.W, p.H, p.Rx),
            GalnovexLucideGeometry.PartKind.Line => MobileLucidePart.Line(p.X, p.Y, p.X2, p.Y2),
            _ => MobileLucidePart.Circle(12, 12, 10),
        };
    }
}

public readonly record struct MobileLucidePart(
    MobileLucidePartKind Kind,
    string Data = "",
    double X = 0,
    double Y = 0,
    double R = 0,
    double W = 0,
    double H = 0,
    double Rx = 0,
    double X2 = 0,
    double Y2 = 0)
{
    public static MobileLucidePart Path(string data) => new(MobileLucidePartKind.Path, data);
    public static MobileLucidePart Circle(double x, double y, double r) => new(MobileLucidePartKind.Circle, "", x, y, r);
    public static MobileLucidePart Rect(double x, double y, double w, double h, double rx) =>
        new(MobileLucidePartKind.Rect, "", x, y, 0, w, h, rx);
    /// <summary>
    /// The start point goes in X and Y and the end point in X2 and Y2, while R, W, H and Rx stay
    /// zero.
    /// </summary>
    public static MobileLucidePart Line(double x1, double y1, double x2, double y2) =>
        new(MobileLucidePartKind.Line, "", x1, y1, 0, 0, 0, 0, x2, y2);
}
