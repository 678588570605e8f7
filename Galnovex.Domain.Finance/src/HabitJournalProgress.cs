namespace Galnovex.Domain.Finance;

/// <summary>
/// Mirror de <c>HabitJournalProgressEngine</c> de 1.x. Helpers puros
/// relativos a un hábito de seguimiento (frecuencia, racha, semanas)
/// y los feedbacks calmados que aparecen al registrar el día. No
/// toca SQLite ni depende de EF Core; cualquier persistencia o
/// transacción se queda en el engine que lo consume.
/// </summary>
public static class HabitJournalProgress
{
    /// <summary>
    /// Cuenta días consecutivos finalizando en <paramref name="today"/>
    /// (o en "ayer" si hoy todavía no figura, como hace 1.x).
    /// </summary>
    public static int CurrentStreakFromDates(IEnumerable<DateOnly> dates, DateOnly today)
    {
        // Duplicate dates collapse into the set.
        var set = new HashSet<DateOnly>(dates);
        if (set.Count == 0)
        {
            return 0;
        }

        var cursor = today;
        // If today is not logged, the streak can still run up to yesterday; a gap of two days
        // gives 0.
        if (!set.Contains(cursor))
        {
            cursor = cursor.AddDays(-1);
            if (!set.Contains(cursor))
            {
                return 0;
            }
        }

        var streak = 0;
        while (set.Contains(cursor))
        {
            streak++;
            cursor = cursor.AddDays(-1);
        }

        return streak;
    }

    /// <summary>
    /// La racha más larga recorriendo el conjunto ordenado. Devuelve 0
    /// si la colección está vacía.
    /// </summary>
    public static int BestStreakFromDates(IEnumerable<DateOnly> dates)
    {
        // Duplicate dates are removed first so that a repeated day does not break the run.
        var ordered = dates.Distinct().OrderBy(d => d).ToList();
        if (ordered.Count == 0)
        {
            return 0;
        }

        var best = 1;
        var current = 1;
        for (var i = 1; i < ordered.Count; i++)
        {
            if (ordered[i] == ordered[i - 1].AddDays(1))
            {
                current++;
                best = Math.Max(best, current);
            }
            else
            {
                current = 1;
            }
        }

        return best;
    }

    /// <summary>
    /// Calcula los límites lunes-domingo de la semana que contiene
    /// <paramref name="date"/>, replicando el cálculo de 1.x (0=lunes).
    /// </summary>
    public static (DateOnly Start, DateOnly End) WeekBounds(DateOnly date)
    {
        // Shifts Sunday = 0 to Monday = 0, so Sunday maps to 6 and its week begins the Monday
        // before.
        var diffToMonday = ((int)date.DayOfWeek + 6) % 7;
        var start = date.AddDays(-diffToMonday);
        var end = start.AddDays(6);
        return (start, end);
    }

    public static string FormatPercent0(double pct)
    {
        // A half rounds away from zero: 12.5 gives "13%".
        return $"{Math.Round(pct, MidpointRounding.AwayFromZero):0}%";
    }

    public static string FormatPercent1(double pct)
    {
        return $"{pct:0.0}%";
    }

    /// <summary>
    /// Hash FNV-1a 32 bits usado para elegir un mensaje determinístico
    /// a partir de <c>userId</c> + <c>seed</c>. Devuelve 0 si
    /// <paramref name="count"/> es menor o igual a cero.
    /// </summary>
    public static int DeterministicIndex(long userId, string seed, int count)
    {
        if (count <= 0)
        {
            return 0;
        }

        var input = $"{userId}:{seed}";
        // unchecked lets the multiplication wrap modulo 2^32, as the FNV-1a hash needs.
        unchecked
        {
            var hash = 2166136261u;
            foreach (var ch in input)
            {
                hash ^= ch;
                hash *= 16777619u;
            }

            // Taking the remainder on the unsigned hash keeps the index between 0 and count-1.
            return (int)(hash % (uint)count);
        }
    }
}
