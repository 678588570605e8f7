using Galnovex.Application.Abstractions;

namespace Galnovex.Application.Localization;

/// <summary>Start-up step that activates the locale stored in the user's profile.</summary>
public sealed class UiLocaleBootstrap
{
    private readonly IAccountStore _accounts;
    private readonly IGalnovexLocalizer _localizer;

    public UiLocaleBootstrap(IAccountStore accounts, IGalnovexLocalizer localizer)
    {
        _accounts = accounts;
        _localizer = localizer;
    }

    /// <summary>Reads the user's preferred locale and applies it without raising a change event.</summary>
    public async Task InitializeAsync(long userId, CancellationToken cancellationToken = default)
    {
        var locale = await _accounts.GetPreferredLocaleAsync(userId, cancellationToken).ConfigureAwait(false);
        _localizer.Apply(locale, notify: false);
    }
}
