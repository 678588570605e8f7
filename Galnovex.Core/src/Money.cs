namespace Galnovex.Core;

/// <summary>
/// Represents an immutable monetary amount using minor units (e.g., cents) with a 3-letter currency code.
/// </summary>
/// <param name="MinorUnits">Amount in smallest currency units (e.g., cents).</param>
/// <param name="CurrencyCode">Three-letter currency code according to ISO 4217, uppercase. E.g., "USD", "EUR", "PKR".</param>
public readonly record struct Money(long MinorUnits, string CurrencyCode)
{
    /// <summary>Creates a <see cref="Money"/> from a decimal major amount and currency, converting to minor units.</summary>
    public static Money FromDecimal(decimal amount, string currencyCode, int decimals = 2)
    {
        var factor = (decimal)Math.Pow(10, decimals);
        // Midpoints round away from zero, so 1.005 with two decimals becomes 100.5, then 101 minor
        // units.
        var minor = decimal.Round(amount * factor, 0, MidpointRounding.AwayFromZero);
        // The decimal-to-long cast throws OverflowException when the rounded amount falls outside
        // the long range.
        return new Money((long)minor, currencyCode);
    }

    /// <summary>Converts this amount to a decimal major unit amount.</summary>
    public decimal ToDecimal(int decimals = 2)
    {
        var factor = (decimal)Math.Pow(10, decimals);
        // With two decimals, 12345 minor units give 123.45.
        return MinorUnits / factor;
    }

    public override string ToString() => $"{ToDecimal():0.00} {CurrencyCode}";
}
