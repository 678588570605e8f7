namespace Galnovex.Application.ReadModels;

/// <summary>Currency settings screen: base currency, how rates are obtained, current rates and refresh status.</summary>
public sealed class CurrencyBoardReadModel
{
    public bool DatabaseFound { get; init; }
    public string? ErrorMessage { get; init; }
    public string BaseCurrency { get; init; } = "COP";
    public string BaseCurrencyLabel { get; init; } = "";
    /// <summary>"automatic", "manual" or "mixed".</summary>
    public string Mode { get; init; } = "";
    public string ModeLabel { get; init; } = "";
    public bool UsesProviderRates { get; init; }
    public bool UsesManualRates { get; init; }
    public string ProviderLabel { get; init; } = "";
    public bool AutoUpdateEnabled { get; init; }
    public int FallbackMaxAgeDays { get; init; }
    public string LastSuccessHuman { get; init; } = "";
    public string StatusMeta { get; init; } = "";
    public string? LastError { get; init; }
    public string? LatestLogStatus { get; init; }
    public IReadOnlyList<CurrencyRateRow> Rates { get; init; } = [];
    public IReadOnlyList<CurrencyOption> CurrencyOptions { get; init; } = [];
}

/// <summary>A currency that can be chosen.</summary>
public sealed class CurrencyOption
{
    public string Code { get; init; } = "";
    public string Label { get; init; } = "";
}

/// <summary>The rate of one currency against the base currency.</summary>
public sealed class CurrencyRateRow
{
    public string From { get; init; } = "";
    public string FromLabel { get; init; } = "";
    public string RateDisplay { get; init; } = "";
    public string SourceLabel { get; init; } = "";
    public string? Provider { get; init; }
    public string AsOfDisplay { get; init; } = "";
    public bool Stale { get; init; }
}
