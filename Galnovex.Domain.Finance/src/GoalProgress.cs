namespace Galnovex.Domain.Finance;

/// <summary>
/// Mirror de <c>GoalProgressEngine</c> de 1.x. Calcula porcentaje de
/// avance, monto restante y resuelve el status efectivo de un objetivo
/// auto-completando cuando los fondos asignados alcanzan el target.
/// Puro: no toca SQLite ni asume colaboradores.
/// </summary>
public static class GoalProgress
{
    public static double Percentage(decimal currentAmount, decimal targetAmount)
    {
        // A zero or negative target counts as fully reached.
        if (targetAmount <= 0m)
        {
            return 100d;
        }

        // The result is capped at 100 but not floored, so a negative current amount gives a
        // negative percentage.
        var pct = (double)(currentAmount / targetAmount * 100m);
        return Math.Round(Math.Min(100d, pct), 2);
    }

    public static decimal Remaining(decimal currentAmount, decimal targetAmount)
    {
        return Math.Max(0m, targetAmount - currentAmount);
    }

    public static bool IsCompleted(string? status, decimal currentAmount, decimal targetAmount)
    {
        // Both English and Spanish spellings are accepted; a null status counts as active.
        var normalized = (status ?? "active").Trim().ToLowerInvariant();
        return normalized == "completed" ||
               normalized == "completada" ||
               (targetAmount > 0m && currentAmount >= targetAmount);
    }

    /// <summary>
    /// Porcentaje visual con un decimal y coma, formato "12,3%" usado
    /// por GetGoalSummary y la pantalla de detalle de objetivo en 1.x.
    /// </summary>
    public static string FormatPercent(double progress)
    {
        // The pattern uses the current culture before the comma swap, so the separator depends on
        // the thread culture.
        return $"{progress:0.0}%".Replace('.', ',');
    }

    /// <summary>
    /// Si los fondos asignados cubren el target y el status actual no es
    /// completed/archived, devuelve "completed"; si el status indica
    /// archived, siempre retorna "archived"; en cualquier otro caso
    /// retorna el estado recortado y normalizado a uno de los valores
    /// contemplados por el motor.
    /// </summary>
    public static string ResolveStatus(string? status, decimal currentAmount, decimal targetAmount)
    {
        var normalized = (status ?? "active").Trim().ToLowerInvariant();
        // Archived takes priority, so a fully funded archived goal stays archived.
        if (normalized == "archived" || normalized == "archivada")
        {
            return "archived";
        }

        if (IsCompleted(normalized, currentAmount, targetAmount) &&
            normalized != "completed" &&
            normalized != "completada")
        {
            return "completed";
        }

        // Any unrecognised status is mapped to "active".
        return normalized switch
        {
            "paused" or "pausada" => "paused",
            "completed" or "completada" => "completed",
            _ => "active",
        };
    }

    public static string StatusLabel(string? status)
    {
        return (status ?? "active").Trim().ToLowerInvariant() switch
        {
            "completed" or "completada" => "Completada",
            "paused" or "pausada" => "Pausada",
            "archived" or "archivada" => "Archivada",
            _ => "Activa",
        };
    }
}
