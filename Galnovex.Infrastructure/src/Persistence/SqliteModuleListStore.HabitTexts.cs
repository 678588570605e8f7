namespace Galnovex.Infrastructure.Persistence;

/// <summary>Fixed texts and units the habits loader (<c>LoadHabitModuleAsync</c>) reads.</summary>
public sealed partial class SqliteModuleListStore
{
    /// <summary>Habit units whose logged values count as hours.</summary>
    private static readonly HashSet<string> HabitHourUnits = ["h", "hora", "horas", "hour", "hours"];

    /// <summary>Tip of the day on the habits board, picked per user and date.</summary>
    private static readonly string[] HabitDailyTips =
    [
        "Empieza con un hábito pequeño y repítelo cada día.",
        "Marca tu hábito apenas lo completes: la racha se construye hoy.",
        "Une cada hábito a un objetivo financiero para darle sentido.",
    ];

    /// <summary>Quote of the day on the habits and journal boards, picked per user and date.</summary>
    private static readonly string[] HabitDailyQuotes =
    [
        "Somos lo que hacemos repetidamente.",
        "Un pequeño progreso cada día suma grandes resultados.",
        "La disciplina es el puente entre las metas y los logros.",
    ];
}
