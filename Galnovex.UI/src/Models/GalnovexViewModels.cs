/*
 * Holds the enums and small view-state types used by the UI layer, plus a static status-badge
 * catalog. StatusBadgePalette builds a case-insensitive index from its 19 static tokens when the
 * class initializes. TryResolve checks that index before a switch of synonyms, and
 * ResolveOrNeutral wraps it with a grey fallback. FromTone and FromGeneral map the two tone enums
 * onto catalog tokens, and variants made with `with` are new record values that leave the catalog
 * unchanged.
 */
using System;
using System.Collections.Generic;

namespace Galnovex.UI.Models;

public enum GalnovexTone
{
    Neutral,
    Accent,
    Success,
    Warning,
    Error,
    Income,
    Expense,
    Debt,
    Goal,
    Fund,
    Investment,
}

public enum GalnovexButtonKind
{
    Primary,
    Secondary,
    Danger,
    Ghost,
    Outline,
    Icon,
}

public enum GalnovexValueTone
{
    Neutral,
    Positive,
    Negative,
}

public enum GalnovexCardKind
{
    Dashboard,
    Kpi,
    Money,
    Goal,
    Debt,
    Investment,
}

public enum GalnovexKpiIconTone
{
    Purple,
    Green,
    Red,
    Blue,
    Teal,
    Orange,
}

public enum GalnovexChipTone
{
    Good,
    Warn,
    Critical,
    Neutral,
}

public enum StatusBadgeTone
{
    None,
    Active,
    Inactive,
    Pending,
    Error,
    Warning,
    Info,
    Success,
}

/// <summary>
/// All properties are init-only except IsFavorite, which can be toggled after creation. Glyph and
/// LucideIcon have separate defaults, so setting one does not change the other.
/// </summary>
public sealed class GalnovexNavItem
{
    public string Id { get; init; } = "";
    public string Title { get; init; } = "";
    public string Glyph { get; init; } = "\uE80F";
    /// <summary>Kebab-case Lucide name (e.g. layout-dashboard). Empty = none.</summary>
    public string LucideIcon { get; init; } = "";
    public bool ShowNewBadge { get; init; }
    public bool IsFavorite { get; set; }
    public string? Group { get; init; }
}

/// <summary>
/// Immutable view model for money boxes on the dashboard.
/// </summary>
public sealed class MoneyBoxViewState
{
    public string Name { get; init; } = "";
    public string BalanceText { get; init; } = "—";
    public string? VariationText { get; init; }
    public bool VariationPositive { get; init; }
    /// <summary>
    /// Progress is stored as given; nothing here clamps it to a range.
    /// </summary>
    public double Progress { get; init; }
    public string Glyph { get; init; } = "\uE8C7";
    public GalnovexTone Tone { get; init; } = GalnovexTone.Accent;
}

/// <summary>
/// Read-only catalog of status badge styles (19 entries + alias resolution),
/// usable when a ViewModel does not supply colors itself.
/// </summary>
public static class StatusBadgePalette
{
    /// <summary>All 19 catalog entries as real data.</summary>
    public static Token Quoted { get; } = new("quoted", "Cotizado", "#E0F2FE", "#0369A1");
    public static Token Approved { get; } = new("approved", "Aprobado", "#DCFCE7", "#15803D");
    public static Token InProduction { get; } = new("in_progress", "En Producción", "#EDE9FE", "#6D28D9");
    public static Token QualityControl { get; } = new("quality_control", "Control de Calidad", "#FEF3C7", "#B45309");
    public static Token ReadyToDeliver { get; } = new("ready_to_deliver", "Listo para Entrega", "#DBEAFE", "#1D4ED8");
    public static Token Delivered { get; } = new("delivered", "Entregado", "#D1FAE5", "#047857");
    public static Token Finished { get; } = new("finished", "Finalizado", "#ECFDF5", "#065F46");
    public static Token Cancelled { get; } = new("cancelled", "Cancelado", "#FEE2E2", "#DC2626");
    public static Token NoPayment { get; } = new("none", "Sin pago", "#F3F4F6", "#6B7280");
    public static Token AdvanceReceived { get; } = new("advance_received", "Anticipo recibido", "#FFF7ED", "#EA580C");
    public static Token PartialReceived { get; } = new("partial_received", "Abono recibido", "#FEF3C7", "#CA8A04");
    public static Token Paid { get; } = new("paid", "Pagado", "#DCFCE7", "#16A34A");
    public static Token Active { get; } = new("active", "Activo", "#DCFCE7", "#16A34A");
    public static Token Inactive { get; } = new("inactive", "Inactivo", "#F3F4F6", "#6B7280");
    public static Token Pending { get; } = new("pending", "Pendiente", "#FEF3C7", "#CA8A04");
    public static Token Error { get; } = new("error", "Error", "#FEE2E2", "#DC2626");
    public static Token Warning { get; } = new("warning", "Advertencia", "#FFF7ED", "#EA580C");
    public static Token Info { get; } = new("info", "Información", "#DBEAFE", "#1D4ED8");
    public static Token Success { get; } = new("success", "Éxito", "#DCFCE7", "#16A34A");

    /// <summary>
    /// This field must stay below the token properties because static initializers run in source
    /// order. If it were placed earlier, BuildIndex would read default tokens, and their null Key
    /// would make the dictionary indexer throw during type initialization.
    /// </summary>
    private static readonly Dictionary<string, Token> ByKey = BuildIndex();

    public readonly record struct Token(string Key, string Label, string Background, string Foreground);

    /// <summary>Known catalog keys plus english and spanish synonyms.</summary>
    public static bool TryResolve(string? key, out Token token)
    {
        if (string.IsNullOrWhiteSpace(key)) { token = default; return false; }
        var normalized = key.Trim().ToLowerInvariant();
        // The catalog is checked first, so a catalog key always wins over a synonym. "none" is the
        // NoPayment key and resolves to "Sin pago", and InProduction's key is "in_progress".
        if (ByKey.TryGetValue(normalized, out token)) return true;

        // Synonyms reuse a catalog token's colors with a new key and label. Some keep the caller's
        // spelling as Key: "Overdue" gives Key "overdue", Label "Vencido" and Error colors. Others
        // are rewritten: "collected" becomes Key "cobrado".
        token = normalized switch
        {
            "completed" => Finished,
            "in_production" or "en_produccion" or "production" => InProduction,
            "paused" => QualityControl with { Key = "paused", Label = "En pausa" },
            "archivado" or "archivada" or "archived" => Inactive with { Key = normalized, Label = "Archivado" },
            "activa" => Active with { Key = "activa", Label = "Activa" },
            "scheduled" or "programado" => Pending with { Key = normalized, Label = "Programado" },
            "overdue" or "vencido" => Error with { Key = normalized, Label = "Vencido" },
            "collected" or "cobrado" => Paid with { Key = "cobrado", Label = "Cobrado" },
            _ => default,
        };
        // Every catalog token has a non-null Key, so a null Key here can only come from the
        // default arm and marks a miss.
        return token.Key != null;
    }

    /// <summary>Resolve unknown domain values to a neutral chip that preserves the caller's label.</summary>
    public static Token ResolveOrNeutral(string? key, string? fallbackLabel = null)
    {
        if (TryResolve(key, out var token)) return token;
        // The fallback uses the same grey pair as Inactive. "draft" with no label gives Key and
        // Label "draft", and a null key gives Key "neutral" and Label "—". A whitespace key is
        // kept as both Key and Label, because only null triggers the fallbacks.
        return new Token(key ?? "neutral", fallbackLabel ?? key ?? "—", "#F3F4F6", "#6B7280");
    }

    /// <summary>
    /// Tones without their own style borrow one. Accent and Investment get Info colors with Label
    /// "Accent", and Neutral or any undefined value gets Inactive colors labeled "Neutral". Key
    /// stays the borrowed token's key.
    /// </summary>
    public static Token FromTone(GalnovexTone tone) => tone switch
    {
        GalnovexTone.Success or GalnovexTone.Income or GalnovexTone.Goal or GalnovexTone.Fund => Success,
        GalnovexTone.Warning => Warning,
        GalnovexTone.Error or GalnovexTone.Expense or GalnovexTone.Debt => Error,
        GalnovexTone.Accent or GalnovexTone.Investment => Info with { Label = "Accent" },
        _ => Inactive with { Label = "Neutral" },
    };

    /// <summary>
    /// None and any value outside the enum fall through to Inactive.
    /// </summary>
    public static Token FromGeneral(StatusBadgeTone tone) => tone switch
    {
        StatusBadgeTone.Active => Active,
        StatusBadgeTone.Inactive => Inactive,
        StatusBadgeTone.Pending => Pending,
        StatusBadgeTone.Error => Error,
        StatusBadgeTone.Warning => Warning,
        StatusBadgeTone.Info => Info,
        StatusBadgeTone.Success => Success,
        _ => Inactive,
    };

    private static Dictionary<string, Token> BuildIndex()
    {
        var tokens = new[]
        {
            Quoted, Approved, InProduction, QualityControl, ReadyToDeliver,
            Delivered, Finished, Cancelled, NoPayment, AdvanceReceived,
            PartialReceived, Paid, Active, Inactive, Pending, Error, Warning, Info, Success,
        };
        var map = new Dictionary<string, Token>(StringComparer.OrdinalIgnoreCase);
        // The indexer overwrites rather than throwing, so a later token with a repeated key would
        // silently replace an earlier one; the 19 current keys are distinct.
        foreach (var t in tokens) map[t.Key] = t;
        return map;
    }
}
