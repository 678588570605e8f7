namespace Galnovex.Application.Abstractions;

/// <summary>A cloud sync warning shown to the user.</summary>
public sealed class CloudSyncAdvisory
{
    public string Message { get; init; } = "";
}
