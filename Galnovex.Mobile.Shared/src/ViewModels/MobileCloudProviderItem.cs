/*
 * Holds one cloud provider row for display, with values set only at creation; unless they are
 * given, the row shows a disconnected status, grey colours and a connect hint.
 */
using Galnovex.Application.Localization.UiStrings;

namespace Galnovex.Mobile.Shared.ViewModels;

public sealed class MobileCloudProviderItem
{
    public required string Key { get; init; }

    public required string Name { get; init; }

    public bool Enabled { get; init; }

    public int? ConnectionId { get; init; }

    public string Account { get; init; } = "";

    public string LastSyncHuman { get; init; } = "";

    public string? LastError { get; init; }

    public string StatusLabel { get; init; } = MobileModuleUiStrings.DisconnectedDefault;

    /// <summary>
    /// Colours are hex RGB strings, and the icon defaults below reuse this grey pair.
    /// </summary>
    public string StatusColor { get; init; } = "#6B7280";

    public string StatusBackground { get; init; } = "#F3F4F6";

    public string IconTint { get; init; } = "#6B7280";

    public string IconBackground { get; init; } = "#F3F4F6";

    public string ActionHint { get; init; } = MobileModuleUiStrings.ProviderConnectHint;
}
