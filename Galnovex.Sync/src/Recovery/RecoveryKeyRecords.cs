/*
 * Holds a recovery key's status (present, confirmed, masked and formatted forms, times) and a
 * newly generated key's three text forms.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Sync.Recovery;

public sealed record RecoveryKeyStatus(
    bool HasKey,
    bool IsConfirmed,
    string? Masked,
    string? Formatted,
    DateTime? CreatedAt,
    DateTime? ConfirmedAt);

public sealed record RecoveryKeyGenerated(string Normalized, string Formatted, string Fingerprint);
