namespace Galnovex.Application.ReadModels;

/// <summary>Settings hub: sections of cards plus the initial setup checklist.</summary>
public sealed class SettingsMasterReadModel
{
    public bool DatabaseFound { get; init; }
    public string? ErrorMessage { get; init; }
    public IReadOnlyList<SettingsSectionRow> Sections { get; init; } = [];
    public SettingsReadinessPanel Readiness { get; init; } = new();
}

/// <summary>Group of settings cards.</summary>
public sealed class SettingsSectionRow
{
    public string Label { get; init; } = "";
    public string Tone { get; init; } = "";
    public string IconGlyph { get; init; } = "";
    public IReadOnlyList<SettingsCardRow> Cards { get; init; } = [];
}

/// <summary>Card that opens one settings screen.</summary>
public sealed class SettingsCardRow
{
    public string Title { get; init; } = "";
    public string Description { get; init; } = "";
    public string IconGlyph { get; init; } = "";
    public string Route { get; init; } = "";
    public string NavTag { get; init; } = "";
    public string Meta { get; init; } = "";
}

/// <summary>Initial setup checklist: which required catalogs are configured.</summary>
public sealed class SettingsReadinessPanel
{
    public bool Complete { get; init; }
    public int Configured { get; init; }
    public int Total { get; init; }
    public int Percentage { get; init; }
    public IReadOnlyList<SettingsReadinessItem> Items { get; init; } = [];
}

/// <summary>One checklist item and the screen that configures it.</summary>
public sealed class SettingsReadinessItem
{
    public string Key { get; init; } = "";
    public string Label { get; init; } = "";
    public string NavTag { get; init; } = "";
    public bool Configured { get; init; }
}
