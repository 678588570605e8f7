/*
 * One trend bar, given as a fraction and a sign flag.
 */
namespace Galnovex.Mobile.Shared.Models;

public sealed class MobileTrendBar
{
    public double Fraction { get; init; }

    public bool IsPositive { get; init; }
}
