/*
 * Immutable records for a stored user, with password hash and onboarding timestamps, and for the
 * raw parameters of a cloud OAuth callback.
 */
namespace Galnovex.Application.Abstractions;

public sealed record AuthUserRecord(
    long Id,
    string Name,
    string Email,
    string PasswordHash,
    string CountryCode,
    DateTimeOffset? OnboardingCompletedAt,
    DateTimeOffset? WizardCompletedAt);

public sealed record CloudOAuthCallbackData(
    string? Code,
    string? State,
    string? Error,
    string? ErrorDescription);
