/*
 * Checks recovery keys by normalizing them through the injected formatter, then testing length and
 * alphabet, and derives a lowercase hex SHA-256 fingerprint for comparison with a stored value.
 * AssertValid does the checking and returns the normalized text. IsValid and MatchesFingerprint
 * call it and turn its InvalidOperationException into false.
 */
using System.Security.Cryptography;
using System.Text;

namespace Galnovex.Sync.Recovery;

/// <summary>
/// Validates Recovery Keys and produces a deterministic SHA-256 fingerprint of the normalized key.
/// </summary>
public sealed class RecoveryKeyValidator
{
    /// <summary>Crockford Base32 alphabet (I, L, O, U excluded for legibility).</summary>
    public const string Alphabet = "0123456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// <summary>Length of the normalized key (uppercase, alphabet-only, no separators).</summary>
    public const int NormalizedLength = 52;

    private readonly RecoveryKeyFormatter _formatter;

    /// <summary>Initializes a new instance of the <see cref="RecoveryKeyValidator"/> class.</summary>
    public RecoveryKeyValidator(RecoveryKeyFormatter formatter) => _formatter = formatter;

    public bool IsValid(string input)
    {
        try
        {
            AssertValid(input);
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    public string AssertValid(string input)
    {
        string normalized = _formatter.Normalize(input);
        // Length is checked first, so a key that is both too short and has bad characters gets the
        // format message.
        if (normalized.Length != NormalizedLength)
        {
            throw new InvalidOperationException(
                "La clave de recuperación no tiene el formato correcto. Debe verse como FNTY-XXXX-XXXX-…");
        }

        foreach (char c in normalized)
        {
            // The comparison is case-sensitive, so lowercase letters pass only if the formatter
            // uppercases them.
            if (!Alphabet.Contains(c))
            {
                throw new InvalidOperationException("La clave de recuperación contiene caracteres no válidos.");
            }
        }

        return normalized;
    }

    public string Fingerprint(string normalizedOrFormatted)
    {
        string normalized = _formatter.Normalize(normalizedOrFormatted);
        // The result is 64 hex characters, since SHA-256 gives 32 bytes.
        byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes(normalized));
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public bool MatchesFingerprint(string input, string fingerprint)
    {
        // A missing stored fingerprint never matches, and the input is not validated.
        if (string.IsNullOrEmpty(fingerprint))
        {
            return false;
        }

        string normalized;
        try
        {
            normalized = AssertValid(input);
        }
        catch (InvalidOperationException)
        {
            return false;
        }

        byte[] a = Encoding.ASCII.GetBytes(fingerprint);
        byte[] b = Encoding.ASCII.GetBytes(Fingerprint(normalized));
        // A stored fingerprint in uppercase hex never matches, because the computed one is
        // lowercased.
        return a.Length == b.Length && CryptographicOperations.FixedTimeEquals(a, b);
    }
}
