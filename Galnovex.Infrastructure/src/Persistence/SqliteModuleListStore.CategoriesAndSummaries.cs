/*
 * Builds the read models behind several list pages from SQLite. These are a habit board whose
 * default categories are seeded per user, journal link options keyed by module, an expense
 * category catalog with subcategories and KPI counts, asset types, decisions, and summary cards
 * for diagnosis, advice and reports. Queries are scoped with a $u user parameter, and the user
 * comes either from SqliteCurrentUser or from the caller. Some query failures are absorbed rather
 * than thrown, as the class summary asks: seeding logs them, the catalog falls back to zeroed
 * KPIs, and link options leave out the failing module.
 */
using System.Globalization;
using System.Linq;
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;
using System.Data.Common;

namespace Galnovex.Infrastructure.Persistence;

/// <summary>
/// Generic module list provider. Do not crash if a table or column does not exist:
/// return an empty list and let the page show its empty state.
/// </summary>
public sealed partial class SqliteModuleListStore : IModuleListStore
{
    /// <summary>
    /// Seeds eleven starter habit categories for a user who has none. It opens its own read-write
    /// connection from _factory instead of using the caller's connection. Every failure, such as a
    /// missing table, is logged at debug level and swallowed, so the habit page still loads without
    /// defaults.
    /// </summary>
    private async Task EnsureDefaultHabitCategoriesAsync(long userId, CancellationToken ct)
    {
        try
        {
            await using var c = _factory.OpenReadWrite();
            await using var countCmd = c.CreateCommand();
            countCmd.CommandText = "SELECT COUNT(*) FROM habit_categories WHERE user_id = $u;";
            countCmd.Parameters.AddWithValue("$u", userId);
            // ExecuteScalarAsync returns an object, so the count is converted before it is
            // compared.
            var n = Convert.ToInt64(await countCmd.ExecuteScalarAsync(ct).ConfigureAwait(false));
            // A single existing category is enough to skip seeding, so the defaults come back only
            // when the user has no categories at all.
            if (n > 0)
            {
                return;
            }

            // Each tuple is (name, icon, color). Note that the insert below binds color before
            // icon, in the order of the table columns.
            var defaults = new[]
            {
                ("Finanzas", "wallet", "#16A34A"),
                ("Salud", "heart", "#EF4444"),
                ("Productividad", "zap", "#F59E0B"),
                ("Espiritual", "sparkles", "#8B5CF6"),
                ("Familia", "home", "#EC4899"),
                ("Negocios", "briefcase", "#0EA5E9"),
                ("Trading", "trending-up", "#14B8A6"),
                ("Estudio", "graduation-cap", "#3B82F6"),
                ("Lectura", "book-open", "#6366F1"),
                ("Empresa", "building-2", "#64748B"),
                ("Personal", "user", "#6D5DF6"),
            };
            // The array index becomes sort_order, so "Finanzas" is stored with 0 and "Personal"
            // with 10, and the seeded order is the display order.
            for (var i = 0; i < defaults.Length; i++)
            {
                var (name, icon, color) = defaults[i];
                // A fresh command is built for each row so that every insert gets its own
                // parameter set.
                await using var cmd = c.CreateCommand();
                cmd.CommandText = """
INSERT INTO habit_categories (user_id, name, color, icon, sort_order, created_at, updated_at)
VALUES ($u, $n, $color, $icon, $sort, datetime('now'), datetime('now'));
""";
                cmd.Parameters.AddWithValue("$u", userId);
                cmd.Parameters.AddWithValue("$n", name);
                cmd.Parameters.AddWithValue("$color", color);
                cmd.Parameters.AddWithValue("$icon", icon);
                cmd.Parameters.AddWithValue("$sort", i);
                await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            _logger.LogDebug(ex, "EnsureDefaultHabitCategories failed for user {UserId}", userId);
        }
    }

    /// <summary>
    /// Resolves the user before seeding because the seed step needs a user id. Seeding finishes
    /// before the habit module is loaded, so a first visit already sees the default categories.
    /// </summary>
    private async Task<ModuleListReadModel> LoadHabitsModuleAsync(SqliteConnection c, CancellationToken ct)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        await EnsureDefaultHabitCategoriesAsync(userId, ct).ConfigureAwait(false);
        return await LoadHabitModuleAsync(c, ct);
    }

    /// <summary>
    /// Builds the habit board from up to 200 unarchived habits of the current user. A habit with no
    /// matching category gets the label "Sin categoría" and category id 0. SQLite sorts NULL first
    /// in ascending order, so those uncategorized habits come before the categorized ones, and
    /// within a category the newest id comes first.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadHabitsAsync(SqliteConnection c, CancellationToken ct)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        const string sql = """
SELECT h.id,
       COALESCE(h.name,''),
       COALESCE(hc.name,'Sin categoría'),
       COALESCE(h.frequency,'daily'),
       COALESCE(h.category_id,0)
FROM habits h
LEFT JOIN habit_categories hc ON hc.id = h.category_id
WHERE h.user_id = $u AND COALESCE(h.is_archived,0) = 0
ORDER BY hc.sort_order, h.id DESC
LIMIT 200;
""";
        var rows = await QueryRowsAsync(c, sql, ct, userId);
        // The category list feeds the board's category rows. Null colors and icons fall back to
        // '#6D5DF6' and 'sparkles', the same color as the seeded "Personal" category.
        var categoryRows = await QueryRowsAsync(
            c,
            "SELECT id, COALESCE(name,''), COALESCE(color,'#6D5DF6'), COALESCE(icon,'sparkles') FROM habit_categories WHERE user_id = $u ORDER BY sort_order, id;",
            ct,
            userId);
        // Journal rows and the streak, pulse and notice texts are left empty here. The filter list
        // is fixed to two entries whatever categories the user has.
        var board = new HabitBoardBlock(
            Rows: rows,
            CategoryRows: categoryRows,
            JournalRows: Array.Empty<ModuleListRow>(),
            StreakLabel: string.Empty,
            CategoryPulse: string.Empty,
            Notice: string.Empty,
            SearchPlaceholder: "Buscar hábitos…",
            CategoryFilters: new[] { "Todos", "Sin categoría" });
        // The same habit rows are set both on the model and on the board.
        return new ModuleListReadModel
        {
            Title = "Hábitos",
            Subtitle = "Acompañamiento que avanza sin fricción.",
            Eyebrow = "Método Galnovex",
            Rows = rows,
            HabitBoard = board,
            Actions = new[] { new ModuleAction { Id = "create", Label = "Nuevo hábito", IsPrimary = true } },
        };
    }

    /// <summary>
    /// Returns, for each linkable module key, up to 30 (id, label) options owned by the user. Keys
    /// are compared without regard to case, so "Income" finds the "income" entry.
    /// </summary>
    private static async Task<IReadOnlyDictionary<string, IReadOnlyList<(long Id, string Label)>>> LoadJournalLinkOptionsAsync(
        SqliteConnection c,
        long userId,
        CancellationToken ct)
    {
        var map = new Dictionary<string, IReadOnlyList<(long, string)>>(StringComparer.OrdinalIgnoreCase);

        // Only the reader execution and the reads are inside the try. A query that throws, for
        // example on a missing table, makes the method return before storing anything, so that
        // module key is absent from the map rather than mapped to an empty list.
        async Task AddAsync(string module, string sql)
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var items = new List<(long, string)>();
            try
            {
                await using var r = await cmd.ExecuteReaderAsync(ct);
                while (await r.ReadAsync(ct))
                {
                    // A null label becomes "#". The queries already COALESCE their label column,
                    // so this only applies if a label still comes back null.
                    items.Add((Convert.ToInt64(r.GetValue(0)), r.GetValue(1)?.ToString() ?? "#"));
                }
            }
            catch
            {
                return;
            }

            map[module] = items;
        }

        // Income and expense labels join the description, or a default word, with the formatted
        // amount using " · ". Both lists show the highest ids first, while the later modules are
        // sorted by name, title or creditor.
        await AddAsync("income", """
SELECT id, COALESCE(description,'Ingreso') || ' · ' || printf('%,.0f', COALESCE(amount,0))
FROM incomes WHERE user_id = $u ORDER BY id DESC LIMIT 30;
""");
        await AddAsync("expense", """
SELECT id, COALESCE(description,'Gasto') || ' · ' || printf('%,.0f', COALESCE(amount,0))
FROM expenses WHERE user_id = $u ORDER BY id DESC LIMIT 30;
""");
        // Archived assets and habits are left out, goals and funds with a deleted_at value are
        // left out, and debts are not filtered beyond the user.
        await AddAsync("asset", """
SELECT id, COALESCE(name,'Activo') FROM assets
WHERE user_id = $u AND COALESCE(is_archived,0) = 0 ORDER BY name LIMIT 30;
""");
        await AddAsync("goal", """
SELECT id, COALESCE(title,'Objetivo') FROM goals
WHERE user_id = $u AND deleted_at IS NULL ORDER BY title LIMIT 30;
""");
        await AddAsync("fund", """
SELECT id, COALESCE(name,'Fondo') FROM capital_funds
WHERE user_id = $u AND deleted_at IS NULL ORDER BY name LIMIT 30;
""");
        await AddAsync("debt", """
SELECT id, COALESCE(creditor,'Deuda') FROM debts
WHERE user_id = $u ORDER BY creditor LIMIT 30;
""");
        await AddAsync("habit", """
SELECT id, COALESCE(name,'Hábito') FROM habits
WHERE user_id = $u AND COALESCE(is_archived,0) = 0 ORDER BY name LIMIT 30;
""");

        return map;
    }

    /// <summary>
    /// Returns true when any keyword occurs as a substring of the name, ignoring case. For example,
    /// "Mercado semanal" with "mercado" gives true. A blank or null name gives false, and so does
    /// an empty keyword list.
    /// </summary>
    private static bool MatchesKeywords(string? name, params string[] keywords)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return false;
        }

        var haystack = name.ToLowerInvariant();
        return keywords.Any(k => haystack.Contains(k, StringComparison.OrdinalIgnoreCase));
    }

    private static bool TryParseDate(string raw, out DateOnly date)
    {
        date = default;
        if (string.IsNullOrWhiteSpace(raw))
        {
            return false;
        }

        // Only the first ten characters are parsed, so a stored "yyyy-MM-dd HH:mm:ss" value is
        // read as its date part. If the invariant-culture parse fails, the current-culture parse
        // is tried next.
        var datePart = raw.Length >= 10 ? raw[..10] : raw;
        return DateOnly.TryParse(datePart, CultureInfo.InvariantCulture, DateTimeStyles.None, out date)
               || DateOnly.TryParse(datePart, out date);
    }

    private static string FormatJournalDate(string iso)
    {
        if (!TryParseDate(iso, out var d))
        {
            return "—";
        }

        // Unparseable input shows an em dash. Otherwise the day number and abbreviated month name
        // are rendered with the es-CO culture.
        return d.ToDateTime(TimeOnly.MinValue).ToString("d MMM", CultureInfo.GetCultureInfo("es-CO"));
    }

    /// <summary>
    /// Trims first and then cuts to max characters, adding an ellipsis. The result can therefore be
    /// max + 1 characters long: "  hola mundo " with max 4 gives "hola…".
    /// </summary>
    private static string Truncate(string text, int max)
    {
        var t = text.Trim();
        return t.Length <= max ? t : t[..max] + "…";
    }

    private static async Task<ModuleListReadModel> LoadDecisionsAsync(SqliteConnection c, CancellationToken ct)
    {
        // The constant columns '', 0 and '' pad each decision to six columns next to id, title and
        // status.
        const string sql = """
SELECT id, title, COALESCE(status,''), '', 0, ''
FROM decisions ORDER BY id DESC LIMIT 100;
""";
        var rows = await QueryRowsAsync(c, sql, ct);
        return ShellList("Decisiones", "Registro de decisiones.", rows, new ModuleAction { Id = "create", Label = "Nueva decisión", IsPrimary = true });
    }

    /// <summary>
    /// Loads the expense category catalog as cards with nested subcategories and four KPIs. The
    /// category query must succeed for any data to show, while the subcategory query may fail
    /// independently.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadExpenseCategoriesAsync(SqliteConnection c, CancellationToken ct)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        var cards = new List<ExpenseCategoryCardRow>();
        var allSubs = new List<ExpenseSubcategoryRow>();

        // If the category query throws, for example because the table is missing, a zeroed model
        // is returned with the same titles and action but no cards or rows.
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id,
       COALESCE(name,''),
       COALESCE(description,''),
       COALESCE(slug,''),
       COALESCE(color,'#6D5DF6'),
       COALESCE(icon,'layers'),
       lower(COALESCE(status,'active')),
       COALESCE(is_standard,0),
       COALESCE(sort_order,0)
FROM expense_categories
WHERE user_id = $u
ORDER BY COALESCE(sort_order,0), name ASC
LIMIT 300;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                // Any status other than "inactive" or "archived" is labelled "Activa". IsActive,
                // however, needs the exact key "active", so an unknown status shows as active but
                // is not counted as active.
                var statusKey = (r.GetValue(6)?.ToString() ?? "active").ToLowerInvariant();
                var statusLabel = statusKey switch
                {
                    "inactive" => "Inactiva",
                    "archived" => "Archivada",
                    _ => "Activa",
                };
                // Nature is filled with the status label, the same text as StatusLabel.
                cards.Add(new ExpenseCategoryCardRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    Name = r.GetValue(1)?.ToString() ?? "",
                    Description = r.GetValue(2)?.ToString() ?? "",
                    Slug = r.GetValue(3)?.ToString() ?? "",
                    Nature = statusLabel,
                    Color = r.GetValue(4)?.ToString() ?? "#6D5DF6",
                    Icon = r.GetValue(5)?.ToString() ?? "layers",
                    StatusKey = statusKey,
                    StatusLabel = statusLabel,
                    IsActive = statusKey == "active",
                    IsStandard = Convert.ToInt32(r.GetValue(7)) != 0,
                    SortOrder = Convert.ToInt32(r.GetValue(8)),
                });
            }
        }
        catch
        {
            return new ModuleListReadModel
            {
                Title = "Catálogo de categorías",
                Subtitle = "Organiza tus gastos con una estructura profesional lista para usar y completamente adaptable.",
                Eyebrow = "Configuración financiera",
                Kpi1Label = "Categorías totales",
                Kpi1 = "0",
                Kpi1Hint = "0 estándar · 0 personalizadas",
                Kpi2Label = "Subcategorías totales",
                Kpi2 = "0",
                Kpi2Hint = "0 estándar · 0 personalizadas",
                Kpi3Label = "Activas",
                Kpi3 = "0",
                Kpi3Hint = "Disponibles al registrar gastos",
                Kpi4Label = "Archivadas",
                Kpi4 = "0",
                Kpi4Hint = "Ocultas sin perder el historial",
                Actions = new[] { new ModuleAction { Id = "create", Label = "Agregar categoría", IsPrimary = true } },
            };
        }

        // This runs only after the categories loaded. If it fails, the cards keep empty
        // subcategory lists and the subcategory KPIs read zero.
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = """
SELECT id,
       expense_category_id,
       COALESCE(name,''),
       COALESCE(description,''),
       COALESCE(slug,''),
       COALESCE(is_standard,0),
       lower(COALESCE(status,'active')),
       COALESCE(sort_order,0)
FROM expense_subcategories
WHERE user_id = $u
ORDER BY COALESCE(sort_order,0), name ASC
LIMIT 2000;
""";
            cmd.Parameters.AddWithValue("$u", userId);
            await using var r = await cmd.ExecuteReaderAsync(ct);
            while (await r.ReadAsync(ct))
            {
                var statusKey = (r.GetValue(6)?.ToString() ?? "active").ToLowerInvariant();
                var statusLabel = statusKey switch
                {
                    "inactive" => "Inactiva",
                    "archived" => "Archivada",
                    _ => "Activa",
                };
                allSubs.Add(new ExpenseSubcategoryRow
                {
                    Id = Convert.ToInt64(r.GetValue(0)),
                    CategoryId = Convert.ToInt64(r.GetValue(1)),
                    Name = r.GetValue(2)?.ToString() ?? "",
                    Description = r.GetValue(3)?.ToString() ?? "",
                    Slug = r.GetValue(4)?.ToString() ?? "",
                    IsStandard = Convert.ToInt32(r.GetValue(5)) != 0,
                    StatusKey = statusKey,
                    StatusLabel = statusLabel,
                    SortOrder = Convert.ToInt32(r.GetValue(7)),
                });
            }
        }
        catch
        {
            // expense_subcategories may not exist yet; subs list stays empty.
        }

        // Groups subcategories by their category id, and each group keeps the SQL order. A
        // subcategory whose category is not among the loaded cards is attached to no card but is
        // still counted in the KPIs.
        var byCat = allSubs
            .GroupBy(s => s.CategoryId)
            .ToDictionary(g => g.Key, g => (IReadOnlyList<ExpenseSubcategoryRow>)g.ToList());

        // The cards are records, so `with` makes a copy that carries the matched subcategories, or
        // an empty array if there are none.
        var enriched = cards.Select(cat => cat with
        {
            Subcategories = byCat.TryGetValue(cat.Id, out var subs) ? subs : Array.Empty<ExpenseSubcategoryRow>(),
        }).ToList();

        // Active and archived totals add categories and subcategories together. For example, take
        // 3 active categories (2 standard) and 5 subcategories (4 standard, 4 active, 1 archived).
        // Kpi1 is then 3 with "2 estándar · 1 personalizadas", Kpi3 is 3 + 4 = 7 and Kpi4 is 0 + 1
        // = 1.
        var standardCount = enriched.Count(c => c.IsStandard);
        var customCount = enriched.Count - standardCount;
        var stdSubCount = allSubs.Count(s => s.IsStandard);
        var customSubCount = allSubs.Count - stdSubCount;
        var activeCount = enriched.Count(c => c.IsActive) + allSubs.Count(s => s.StatusKey == "active");
        var archivedCount = enriched.Count(c => c.StatusKey == "archived") + allSubs.Count(s => s.StatusKey == "archived");

        // Besides the cards, each category also becomes a plain row whose meta reads like "Activa
        // · description".
        return new ModuleListReadModel
        {
            Title = "Catálogo de categorías",
            Subtitle = "Organiza tus gastos con una estructura profesional lista para usar y completamente adaptable.",
            Eyebrow = "Configuración financiera",
            Kpi1Label = "Categorías totales",
            Kpi1 = enriched.Count.ToString("0"),
            Kpi1Hint = $"{standardCount} estándar · {customCount} personalizadas",
            Kpi2Label = "Subcategorías totales",
            Kpi2 = allSubs.Count.ToString("0"),
            Kpi2Hint = $"{stdSubCount} estándar · {customSubCount} personalizadas",
            Kpi3Label = "Activas",
            Kpi3 = activeCount.ToString("0"),
            Kpi3Hint = "Disponibles al registrar gastos",
            Kpi4Label = "Archivadas",
            Kpi4 = archivedCount.ToString("0"),
            Kpi4Hint = "Ocultas sin perder el historial",
            ExpenseCategoryCards = enriched,
            Rows = enriched.Select(c => new ModuleListRow
            {
                Id = c.Id,
                Label = c.Name,
                Meta = $"{c.StatusLabel} · {c.Description}",
            }).ToList(),
            Actions = new[] { new ModuleAction { Id = "create", Label = "Agregar categoría", IsPrimary = true } },
        };
    }

    /// <summary>
    /// Lists the user's own asset types together with shared types that have a NULL user_id, each
    /// with a count of the user's assets of that type. When at.id is NULL, the COALESCE makes the
    /// comparison true for every asset with a non-null type id.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadAssetTypesAsync(SqliteConnection c, CancellationToken ct)
    {
        var userId = await SqliteCurrentUser.ResolveAsync(c, ct).ConfigureAwait(false);
        var rows = await QueryRowsAsync(
            c,
            """
SELECT COALESCE(at.id, 0),
       COALESCE(at.name, 'Activo'),
       (SELECT COUNT(*) FROM assets a WHERE a.user_id = $u AND a.asset_type_id = COALESCE(at.id, a.asset_type_id))
FROM asset_types at
WHERE at.user_id = $u OR at.user_id IS NULL
ORDER BY at.name;
""",
            ct,
            userId);
        return ShellList("Tipos de activo", "Catálogo compartido con Activos.", rows, new ModuleAction { Id = "create", Label = "Nuevo tipo", IsPrimary = true });
    }

    /// <summary>
    /// The record counts are all-time totals. The amounts run from the start of the current month
    /// as SQLite's 'now' computes it, which is UTC. Only expenses marked 'paid' enter the spent
    /// amount, while the expense count includes every expense.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadDiagnosisAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var incomes = await ScalarAsync(c, "SELECT COUNT(*) FROM incomes WHERE user_id = $u;", ct, userId);
        var expenses = await ScalarAsync(c, "SELECT COUNT(*) FROM expenses WHERE user_id = $u;", ct, userId);
        var debts = await ScalarAsync(c, "SELECT COUNT(*) FROM debts WHERE user_id = $u;", ct, userId);
        var vaults = await ScalarAsync(c, "SELECT COUNT(*) FROM money_vaults WHERE user_id = $u;", ct, userId);
        var incomeAmt = await ScalarAsync(c, """
SELECT COALESCE(SUM(amount),0) FROM incomes
WHERE user_id = $u AND date(received_at) >= date('now','start of month');
""", ct, userId);
        var spent = await ScalarAsync(c, """
SELECT COALESCE(SUM(amount),0) FROM expenses
WHERE user_id = $u AND payment_status = 'paid'
  AND date(spent_at) >= date('now','start of month');
""", ct, userId);

        // The monthly flow insight is income minus paid spending. For example, 2,000 received and
        // 750 paid shows the formatted value of 1,250.
        return new ModuleListReadModel
        {
            Title = "Diagnóstico",
            Subtitle = "Integridad financiera — datos vivos desde SQLite (página DiagnosisPage usa LoadDiagnosisBoard).",
            Kpi1Label = "Ingresos (mes)",
            Kpi1 = FormatKpiMoney(incomeAmt),
            Kpi1Hint = $"{incomes:0} registros",
            Kpi2Label = "Gastos pagados (mes)",
            Kpi2 = FormatKpiMoney(spent),
            Kpi2Hint = $"{expenses:0} registros",
            Kpi3Label = "Deudas / bóvedas",
            Kpi3 = $"{debts:0} / {vaults:0}",
            Insights = new[]
            {
                "Recalcular repara proyecciones sin inventar liquidez.",
                "Rebuild balances alinea bóvedas con liquidez canónica.",
                "Flujo mes: " + FormatKpiMoney(incomeAmt - spent) + ".",
            },
            Actions = new[]
            {
                new ModuleAction { Id = "recalculate", Label = "Recalcular" },
                new ModuleAction { Id = "rebuild", Label = "Reparar saldos", IsPrimary = true },
            },
        };
    }

    /// <summary>
    /// Builds the advice summary from month-to-date income, paid expenses, pending utility from
    /// capital_utilities and the remaining debt balance. Net flow is income minus paid expenses.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadCeoSummaryAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var income = await ScalarAsync(c, """
SELECT COALESCE(SUM(amount),0) FROM incomes
WHERE user_id = $u AND date(received_at) >= date('now','start of month');
""", ct, userId);
        var expense = await ScalarAsync(c, """
SELECT COALESCE(SUM(amount),0) FROM expenses
WHERE user_id = $u AND payment_status = 'paid'
  AND date(spent_at) >= date('now','start of month');
""", ct, userId);
        var pending = await ScalarAsync(c, """
SELECT COALESCE(SUM(pending_amount),0) FROM capital_utilities
WHERE user_id = $u AND status = 'pending';
""", ct, userId);
        var liab = await ScalarAsync(c, "SELECT COALESCE(SUM(remaining_balance),0) FROM debts WHERE user_id = $u;", ct, userId);
        var net = income - expense;

        return new ModuleListReadModel
        {
            Title = "Consejos / Analista IA",
            Subtitle = "Resumen SQLite — abre Analista IA para el motor CEO completo.",
            Kpi1Label = "Flujo del mes",
            Kpi1 = FormatKpiMoney(net),
            Kpi2Label = "Utilidad pendiente",
            Kpi2 = FormatKpiMoney(pending),
            Kpi3Label = "Pasivos",
            Kpi3 = FormatKpiMoney(liab),
            Insights = new[]
            {
                income <= 0.009m && expense <= 0.009m
                    ? "Aún no hay movimientos este mes — registra ingresos/gastos para recomendaciones."
                    : $"Ingresos {FormatKpiMoney(income)} · Gastos {FormatKpiMoney(expense)} este mes.",
                pending > 0.009m ? "Asigna " + FormatKpiMoney(pending) + " de utilidad pendiente." : "Sin utilidad pendiente de asignar.",
            },
            Actions = new[] { new ModuleAction { Id = "analyze", Label = "Abrir Analista IA", IsPrimary = true } },
        };
    }

    /// <summary>
    /// Builds the report summary from paid income and expenses counted from the start of the
    /// current year and from the current value of unarchived assets. The result insight subtracts
    /// expenses from income, so 1,000 and 400 show 600.
    /// </summary>
    private static async Task<ModuleListReadModel> LoadReportsSummaryAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        var yearIncome = await ScalarAsync(c, """
SELECT COALESCE(SUM(amount),0) FROM incomes
WHERE user_id = $u AND date(received_at) >= date('now','start of year');
""", ct, userId);
        var yearExpense = await ScalarAsync(c, """
SELECT COALESCE(SUM(amount),0) FROM expenses
WHERE user_id = $u AND payment_status = 'paid'
  AND date(spent_at) >= date('now','start of year');
""", ct, userId);
        var assets = await ScalarAsync(c, """
SELECT COALESCE(SUM(current_value),0) FROM assets
WHERE user_id = $u AND COALESCE(is_archived,0)=0;
""", ct, userId);

        return new ModuleListReadModel
        {
            Title = "Reportes",
            Subtitle = "Totales anuales desde SQLite — UI completa: Vista Ejecutiva.",
            Kpi1Label = "Ingresos YTD",
            Kpi1 = FormatKpiMoney(yearIncome),
            Kpi2Label = "Gastos YTD",
            Kpi2 = FormatKpiMoney(yearExpense),
            Kpi3Label = "Activos",
            Kpi3 = FormatKpiMoney(assets),
            Insights = new[]
            {
                "Resultado YTD: " + FormatKpiMoney(yearIncome - yearExpense) + ".",
                "Export PDF/Excel vive en ReportsExecutivePage + LoadExecutiveReport.",
            },
            Actions = new[] { new ModuleAction { Id = "generate", Label = "Abrir reportes", IsPrimary = true } },
        };
    }
}
