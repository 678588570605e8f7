namespace Galnovex.Mobile.Shared.ViewModels;

/// <summary>
/// Immutable display row for one stored backup version, tied to its connection by ConnectionId.
/// </summary>
public sealed class MobileCloudVersionItem
{
    public int Id { get; init; }

    public int ConnectionId { get; init; }

    public required string RemoteId { get; init; }

    public required string Title { get; init; }

    public required string Subtitle { get; init; }

    /// <summary>
    /// Empty when no size is shown.
    /// </summary>
    public string SizeLabel { get; init; } = "";

    /// <summary>The size and icon under the names the shared archive card binds.</summary>
    public string AmountLabel => SizeLabel;

    public string MetaIcon => "cloud";
}
