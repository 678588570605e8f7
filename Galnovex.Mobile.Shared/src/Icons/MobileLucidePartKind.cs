/*
 * Names the four shape kinds that make up a mobile icon.
 */
namespace Galnovex.Mobile.Shared.Icons;

public enum MobileLucidePartKind
{
    Path,
    Circle,
    Rect,
    Line
}
