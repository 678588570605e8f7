namespace Galnovex.Application.Projects;

/// <summary>Operational status of a project: label, colours and icon, plus the list offered in forms.</summary>
public static class ProjectOperationalStatus
{
    /// <summary>Status keys and labels offered in project forms.</summary>
    public static IReadOnlyList<(string Value, string Label)> Options { get; } =
    [
        ("in_progress", "En Producción"),
        ("delivered", "Entregado"),
        ("finished", "Finalizado"),
        ("cancelled", "Cancelado"),
    ];

    /// <summary>Label, background, foreground and Lucide icon for a status key (unknown keys read as in progress).</summary>
    public static (string Label, string Bg, string Fg, string Icon) Resolve(string? status) =>
        (status ?? "").Trim().ToLowerInvariant() switch
        {
            "delivered" => ("Entregado", "#D1FAE5", "#047857", "package-check"),
            "finished" or "completed" => ("Finalizado", "#ECFDF5", "#065F46", "check-circle"),
            "cancelled" => ("Cancelado", "#FEE2E2", "#DC2626", "x-circle"),
            "paused" => ("En pausa", "#F3F4F6", "#6B7280", "pause-circle"),
            _ => ("En Producción", "#EDE9FE", "#6D28D9", "play-circle"),
        };

    /// <summary>Finished and cancelled projects take no new incomes, expenses or payments.</summary>
    public static bool AllowsNewFinancialAssociation(string? status) =>
        (status ?? "").Trim().ToLowerInvariant() is not ("finished" or "completed" or "cancelled");
}

/// <summary>Payment status of a project, derived from what was collected against the contracted amount.</summary>
public static class ProjectFinancialStatus
{
    /// <summary>Status keys and labels offered in filters.</summary>
    public static IReadOnlyList<(string Value, string Label)> Options { get; } =
    [
        ("none", "Sin pago"),
        ("advance_received", "Anticipo recibido"),
        ("partial_received", "Abono recibido"),
        ("paid", "Pagado"),
    ];

    /// <summary>
    /// Paid once the collected amount reaches a positive contracted amount; otherwise partial when a partial or
    /// final payment exists, advance when only an advance exists, none when nothing was collected.
    /// </summary>
    public static (string Key, string Label, string Background, string Foreground, string Icon) Resolve(
        decimal contracted, decimal paid, bool hasAdvance, bool hasCollection)
    {
        if (contracted > 0 && paid >= contracted)
            return ("paid", "Pagado", "#DCFCE7", "#16A34A", "check-circle");
        if (hasCollection || (paid > 0 && !hasAdvance))
            return ("partial_received", "Abono recibido", "#FEF3C7", "#CA8A04", "circle-dot");
        if (hasAdvance)
            return ("advance_received", "Anticipo recibido", "#FFF7ED", "#EA580C", "hand-coins");
        return ("none", "Sin pago", "#F3F4F6", "#6B7280", "circle");
    }
}
