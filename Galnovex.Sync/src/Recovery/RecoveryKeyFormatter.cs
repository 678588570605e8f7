/*
 * Converts between the compact key string and the grouped FNTY form shown to users, and masks the
 * middle of a key for display.
 */
using System.Security.Cryptography;
using System.Text.RegularExpressions;

namespace Galnovex.Sync.Recovery;

/// <summary>
/// Offline normalization + formatting helpers for the recovery key.
/// </summary>
public sealed partial class RecoveryKeyFormatter
{
    public const string Prefix = "FNTY";
    public const int GroupSize = 4;

    /// <summary>
    /// Does not strip the prefix, so the input should already be normalized. For example,
    /// "abcd1234ef" becomes "FNTY-ABCD-1234-EF", and input with no alphanumerics returns "".
    /// </summary>
    public string Format(string normalized)
    {
        var clean = NonAlphaNumeric().Replace(normalized.ToUpperInvariant(), "");
        if (clean.Length == 0) return "";
        var groups = new List<string>();
        for (var i = 0; i < clean.Length; i += GroupSize)
        {
            groups.Add(clean.Substring(i, Math.Min(GroupSize, clean.Length - i)));
        }
        return $"{Prefix}-{string.Join("-", groups)}";
    }

    /// <summary>
    /// Spaces, underscores and dots count as dashes, and a leading group that is exactly FNTY is
    /// dropped. For example, "fnty-abcd 1234_ef" becomes "ABCD1234EF".
    /// </summary>
    public string Normalize(string input)
    {
        var parts = input
            .Trim()
            .ToUpperInvariant()
            .Replace(' ', '-')
            .Replace('_', '-')
            .Replace('.', '-')
            .Split('-', StringSplitOptions.RemoveEmptyEntries)
            .ToList();

        if (parts.Count > 0 && parts[0] == Prefix)
            parts.RemoveAt(0);

        var compact = string.Concat(parts);
        return NonAlphaNumeric().Replace(compact, "");
    }

    /// <summary>
    /// Keeps the first and last four characters, so "ABCD1234EF" shows as
    /// FNTY-ABCD-••••-••••-••••-34EF.
    /// </summary>
    public string Masked(string formatted)
    {
        var normalized = Normalize(formatted);
        if (normalized.Length < 8) return $"{Prefix}-••••-••••-••••";
        var first = normalized[..4];
        var last = normalized[^4..];
        return $"{Prefix}-{first}-••••-••••-••••-{last}";
    }

    [GeneratedRegex("[^0-9A-Z]")]
    private static partial Regex NonAlphaNumeric();
}
