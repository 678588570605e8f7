namespace Galnovex.Application.ReadModels;

/// <summary>Sidebar integrity teaser: Status is "ok", "warn" or "error".</summary>
public sealed class DiagnosisTeaserResult
{
    public string Status { get; init; } = "ok";
    public string Label { get; init; } = "";
}
