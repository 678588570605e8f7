namespace Galnovex.Application.ReadModels;

/// <summary>Appearance settings: how money amounts are shown, with a full and an abbreviated example.</summary>
public sealed class AppearanceBoardReadModel
{
    public bool DatabaseFound { get; init; }
    public string? ErrorMessage { get; init; }
    /// <summary>"full" or "abbreviated".</summary>
    public string MoneyDisplay { get; init; } = "full";
    public string BaseCurrency { get; init; } = "COP";
    public string FullExample { get; init; } = "";
    public string AbbreviatedExample { get; init; } = "";
}
