namespace Galnovex.Application.Updates;

/// <summary>Compares version strings such as "2.1.0", "v2.1" or "2.1.0-beta.2".</summary>
public static class SemanticVersionComparer
{
    /// <summary>True when the candidate is a later version than the baseline; a blank candidate is never newer.</summary>
    public static bool IsNewer(string? candidate, string? baseline) =>
        !string.IsNullOrWhiteSpace(candidate) && Compare(candidate, baseline ?? "") > 0;

    /// <summary>Numeric parts compare first (missing parts count as 0); a release outranks a pre-release.</summary>
    public static int Compare(string left, string right)
    {
        var (ln, lp) = Parse(left);
        var (rn, rp) = Parse(right);
        for (var i = 0; i < Math.Max(ln.Length, rn.Length); i++)
        {
            var c = (i < ln.Length ? ln[i] : 0).CompareTo(i < rn.Length ? rn[i] : 0);
            if (c != 0)
                return c;
        }

        if (lp.Length == 0 || rp.Length == 0)
            return lp.Length == rp.Length ? 0 : lp.Length == 0 ? 1 : -1;
        return string.Compare(lp, rp, StringComparison.OrdinalIgnoreCase);
    }

    private static (long[] Numbers, string PreRelease) Parse(string version)
    {
        var v = version.Trim().TrimStart('v', 'V').Split('+')[0];
        var dash = v.IndexOf('-');
        var pre = dash >= 0 ? v[(dash + 1)..] : "";
        var core = dash >= 0 ? v[..dash] : v;
        var numbers = core.Split('.', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => long.TryParse(new string(p.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : 0)
            .ToArray();
        return (numbers, pre);
    }
}
