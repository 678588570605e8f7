/*
 * Builds the read model for the settings hub: a fixed set of sections with navigation cards, most
 * labelled with a live count from the local SQLite database, plus the initial-setup readiness
 * panel. LoadAsync opens one read-only connection and settles which user to count for. It then
 * passes that connection and user id to InitialSetupReadinessReader and to LoadCountsAsync, which
 * runs one scalar query per table through CountAsync or ScalarTextAsync. BuildSections turns the
 * resulting Counts into card rows. When the database file is absent or loading throws, the same
 * sections are built from default counts, so the page still renders with zeros.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.ReadModels;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Logging;

namespace Galnovex.Infrastructure.Persistence;

public sealed class SqliteSettingsMasterStore : ISettingsMasterStore
{
    /// <summary>
    /// Supplies the DatabaseExists check and the read-only connection used for every query.
    /// </summary>
    private readonly SqliteConnectionFactory _factory;
    private readonly ILogger<SqliteSettingsMasterStore> _logger;

    public SqliteSettingsMasterStore(
        SqliteConnectionFactory factory,
        ILogger<SqliteSettingsMasterStore> logger)
    {
        _factory = factory;
        _logger = logger;
    }

    /// <summary>
    /// userId defaults to 1 but replaces the database-resolved user only if that id exists in
    /// users. Exceptions raised inside the try are turned into a model rather than thrown.
    /// </summary>
    public async Task<SettingsMasterReadModel> LoadAsync(long userId = 1, CancellationToken cancellationToken = default)
    {
        // Returns without opening a connection. Sections come from default Counts: every count is
        // 0, so cards read like "0 fuentes activas", and the currency card shows an empty code.
        if (!_factory.DatabaseExists)
            return new SettingsMasterReadModel { DatabaseFound = false, ErrorMessage = "No se encontró la base de datos de Galnovex365.", Sections = BuildSections(default), Readiness = InitialSetupReadinessReader.EmptyPanel() };

        try
        {
            await using var c = _factory.OpenReadOnly();
            // Starts from the user the database itself reports; the explicit userId below may
            // replace it.
            var resolvedUserId = await SqliteCurrentUser.ResolveReadOnlyAsync(c, cancellationToken).ConfigureAwait(false);
            // Non-positive ids skip the existence check, so userId 0 leaves the resolved user in
            // place.
            if (userId > 0)
            {
                // A SqliteException here, such as a missing users table, is swallowed so the
                // resolved user stays in effect instead of failing the whole load.
                try
                {
                    await using var check = c.CreateCommand();
                    check.CommandText = "SELECT 1 FROM users WHERE id = $id LIMIT 1;";
                    check.Parameters.AddWithValue("$id", userId);
                    // ExecuteScalar yields null when no row matches, so only an id present in
                    // users overrides resolvedUserId.
                    if (await check.ExecuteScalarAsync(cancellationToken).ConfigureAwait(false) is not null)
                        resolvedUserId = userId;
                }
                catch (SqliteException)
                {
                }
            }

            // Readiness and counts share the open connection and the same resolved user, so both
            // describe one user.
            var readiness = await InitialSetupReadinessReader.LoadAsync(c, resolvedUserId, cancellationToken).ConfigureAwait(false);

            var counts = await LoadCountsAsync(c, resolvedUserId, cancellationToken).ConfigureAwait(false);
            return new SettingsMasterReadModel { DatabaseFound = true, Readiness = readiness, Sections = BuildSections(counts) };
        }
        catch (Exception ex)
        {
            // Failures here, including any from the readiness reader, are logged and reported
            // through ErrorMessage. The result has DatabaseFound false and zeroed sections, the
            // same shape as the missing-file case.
            _logger.LogWarning(ex, "Settings master load failed");
            return new SettingsMasterReadModel { DatabaseFound = false, ErrorMessage = ex.Message, Sections = BuildSections(default), Readiness = InitialSetupReadinessReader.EmptyPanel() };
        }
    }

    /// <summary>
    /// Runs the queries one after another on one connection. Each query that raises SqliteException
    /// contributes 0 on its own (null for the currency), so one missing table doesn't blank the
    /// other counts.
    /// </summary>
    private static async Task<Counts> LoadCountsAsync(SqliteConnection c, long userId, CancellationToken ct)
    {
        // COALESCE makes a null is_active count as active.
        var incomeSources = await CountAsync(c, """
            SELECT COUNT(*) FROM income_sources
            WHERE user_id = $u AND COALESCE(is_active, 1) = 1;
            """, userId, ct);
        var origins = await CountAsync(c, """
            SELECT COUNT(*) FROM financial_origins
            WHERE user_id = $u AND archived_at IS NULL;
            """, userId, ct);
        var funds = await CountAsync(c, """
            SELECT COUNT(*) FROM capital_funds
            WHERE user_id = $u AND status = 'active' AND deleted_at IS NULL;
            """, userId, ct);
        var purposes = await CountAsync(c, """
            SELECT COUNT(*) FROM financial_purposes
            WHERE user_id = $u AND status = 'active' AND deleted_at IS NULL;
            """, userId, ct);
        // Distributions and debts are counted with no status filter.
        var distributions = await CountAsync(c, """
            SELECT COUNT(*) FROM capital_distributions WHERE user_id = $u;
            """, userId, ct);
        var goals = await CountAsync(c, """
            SELECT COUNT(*) FROM goals
            WHERE user_id = $u AND status != 'archived' AND deleted_at IS NULL;
            """, userId, ct);
        // COALESCE makes a null is_archived count as not archived.
        var assets = await CountAsync(c, """
            SELECT COUNT(*) FROM assets
            WHERE user_id = $u AND COALESCE(is_archived, 0) = 0;
            """, userId, ct);
        var assetTypes = await CountAsync(c, """
            SELECT COUNT(*) FROM asset_types
            WHERE user_id = $u AND status = 'active' AND deleted_at IS NULL;
            """, userId, ct);
        var debts = await CountAsync(c, "SELECT COUNT(*) FROM debts WHERE user_id = $u;", userId, ct);
        var habits = await CountAsync(c, """
            SELECT COUNT(*) FROM habits
            WHERE user_id = $u AND COALESCE(is_archived, 0) = 0;
            """, userId, ct);
        var categories = await CountAsync(c, """
            SELECT COUNT(*) FROM expense_categories
            WHERE user_id = $u AND status = 'active';
            """, userId, ct);
        var vaults = await CountAsync(c, """
            SELECT COUNT(*) FROM money_vaults
            WHERE user_id = $u AND status = 'active';
            """, userId, ct);
        var paymentMethods = await CountAsync(c, """
            SELECT COUNT(*) FROM payment_methods
            WHERE user_id = $u AND status = 'active';
            """, userId, ct);
        var suppliers = await CountAsync(c, """
            SELECT COUNT(*) FROM suppliers
            WHERE user_id = $u AND status = 'active';
            """, userId, ct);
        // backup_archives is not scoped to a user; bindUser false skips binding $u, and the count
        // covers every archive in the file.
        var backups = await CountAsync(c, "SELECT COUNT(*) FROM backup_archives;", userId, ct, bindUser: false);
        // A row with a null base_currency gives 'COP' through COALESCE. No row at all returns
        // null, which the fallback below also maps to 'COP'.
        var baseCurrency = await ScalarTextAsync(c, """
            SELECT COALESCE(base_currency, 'COP') FROM currency_settings
            WHERE user_id = $u LIMIT 1;
            """, userId, ct);
        // Arguments must follow the positional order of Counts; only the last is a string.
        return new Counts(incomeSources, origins, funds, purposes, distributions, goals, assets, assetTypes, debts, habits, categories, vaults, paymentMethods, suppliers, backups, baseCurrency ?? "COP");
    }

    /// <summary>
    /// Labels, tones, glyphs, routes and nav tags are fixed; only the Meta line of counted cards
    /// varies with data. The journal, decisions and appearance cards carry fixed Meta text.
    /// </summary>
    private static IReadOnlyList<SettingsSectionRow> BuildSections(Counts counts)
    {
        // Uses the singular only for exactly 1; zero and larger numbers take the plural. For
        // example, Plural(1, "fondo activo", "fondos activos") gives "1 fondo activo", while n = 0
        // gives "0 fondos activos".
        string Plural(int n, string one, string many) => $"{n} {(n == 1 ? one : many)}";

        return
        [
            new SettingsSectionRow
            {
                Label = "Ingresos",
                Tone = "is-green",
                IconGlyph = "\uE9D9",
                Cards =
                [
                    Card("Fuentes de Ingreso", "Administra todas las fuentes que te generan ingresos.", "\uE8C7", "income-sources", "income-sources", Plural(counts.IncomeSourcesActive, "fuente activa", "fuentes activas")),
                    Card("Orígenes de Ingreso", "Define los orígenes específicos de donde proviene tu dinero.", "\uE825", "financial-origins", "financial-origins", Plural(counts.OriginsActive, "origen activo", "orígenes activos")),
                ],
            },
            new SettingsSectionRow
            {
                Label = "Capital",
                Tone = "is-purple",
                IconGlyph = "\uE8B7",
                Cards =
                [
                    Card("Fondos de Capital", "Crea y administra fondos para objetivos específicos.", "\uE8C7", "capital-funds", "funds", Plural(counts.FundsActive, "fondo activo", "fondos activos")),
                    Card("Asignaciones de Capital", "Asigna capital a fondos y objetivos financieros.", "\uE9D2", "capital", "capital", Plural(counts.Distributions, "asignación registrada", "asignaciones registradas")),
                ]
            },
            new SettingsSectionRow
            {
                Label = "Patrimonio",
                Tone = "is-blue",
                IconGlyph = "\uE825",
                Cards =
                [
                    Card("Objetivos Financieros", "Define y administra tus metas financieras.", "\uE735", "goals", "goals", Plural(counts.GoalsActive, "objetivo activo", "objetivos activos")),
                    Card("Activos", "Registra y administra todos tus activos.", "\uE80F", "assets", "assets", Plural(counts.Assets, "activo registrado", "activos registrados")),
                    Card("Tipos de Activos", "Define el catálogo personal de tipos patrimoniales.", "\uE8B7", "asset-types", "asset-types", Plural(counts.AssetTypesActive, "tipo activo", "tipos activos")),
                    Card("Pasivos", "Registra y administra todas tus obligaciones.", "\uE8C8", "debts", "debts", Plural(counts.Debts, "pasivo registrado", "pasivos registrados")),
                ]
            },
            new SettingsSectionRow
            {
                Label = "Productividad",
                Tone = "is-orange",
                IconGlyph = "\uE73E",
                Cards =
                [
                    Card("Hábitos", "Crea hábitos positivos y monitorea tu progreso.", "\uE73E", "habits", "habits", Plural(counts.Habits, "hábito activo", "hábitos activos")),
                    Card("Journal", "Registra reflexiones y aprendizajes diarios.", "\uE8A5", "journal", "journal", "Diario personal"),
                    Card("Decisiones", "Documenta decisiones importantes y sus resultados.", "\uE9D2", "decisions", "decisions", "Registro de decisiones"),
                ]
            },
            new SettingsSectionRow
            {
                Label = "Catálogos",
                Tone = "is-pink",
                IconGlyph = "\uE8B7",
                Cards =
                [
                    Card("Categorías", "Administra categorías y subcategorías de gastos e ingresos.", "\uE8B7", "expense-categories", "categories", Plural(counts.CategoriesActive, "categoría activa", "categorías activas")),
                ]
            },
            new SettingsSectionRow
            {
                Label = "Finanzas",
                Tone = "is-green",
                IconGlyph = "\uE8C8",
                Cards =
                [
                    Card("Bóvedas de Dinero", "Reserva dinero para obligaciones y gastos futuros sin moverlo de tus cuentas.", "\uE72E", "money-vaults", "money-vaults", Plural(counts.VaultsActive, "bóveda activa", "bóvedas activas")),
                    Card("Métodos de Pago", "Define cómo recibes y pagas dinero en todos los módulos.", "\uE8C7", "payment-methods", "payment-methods", Plural(counts.PaymentMethodsActive, "método activo", "métodos activos")),
                    Card("Proveedores", "Catálogo ligero para relacionar proveedores con gastos y proyectos.", "\uE821", "suppliers", "suppliers", Plural(counts.SuppliersActive, "proveedor activo", "proveedores activos")),
                ]
            },
            new SettingsSectionRow
            {
                Label = "Sistema",
                Tone = "is-orange",
                IconGlyph = "\uE713",
                Cards =
                [
                    Card("Apariencia", "Elige si los importes se muestran completos o abreviados en tableros.", "\uE706", "appearance-settings", "appearance-settings", "Formato monetario · Predeterminado: valor completo"),
                    Card("Moneda y Tipo de Cambio", "Configura la moneda principal y las tasas usadas para presentar tus valores.", "\uE8C7", "currency-settings", "currency-settings", "Moneda principal: " + counts.BaseCurrency),
                    Card("Copias de Seguridad", "Crea, programa y restaura respaldos completos de tu información.", "\uE72E", "backups", "backups", Plural(counts.Backups, "copia registrada", "copias registradas")),
                ]
            },
        ];
    }

    /// <summary>
    /// Route and navTag are separate because they can differ, as with route "capital-funds" under
    /// nav tag "funds".
    /// </summary>
    private static SettingsCardRow Card(string title, string description, string glyph, string route, string navTag, string meta) =>
        new()
        {
            Title = title,
            Description = description,
            IconGlyph = glyph,
            Route = route,
            NavTag = navTag,
            Meta = meta,
        };

    /// <summary>
    /// Returns 0 when the query raises SqliteException, for example when a table or column is
    /// absent from the schema. bindUser must be false for SQL that has no $u parameter.
    /// </summary>
    private static async Task<int> CountAsync(SqliteConnection c, string sql, long userId, CancellationToken ct, bool bindUser = true)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            if (bindUser)
                cmd.Parameters.AddWithValue("$u", userId);
            var r = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            // A null scalar is read as 0. COUNT(*) comes back as a 64-bit integer, which
            // Convert.ToInt32 narrows to int.
            return Convert.ToInt32(r ?? 0);
        }
        catch (SqliteException)
        {
            return 0;
        }
    }

    /// <summary>
    /// Works like CountAsync but returns the first column as text. It returns null when no row
    /// matches or SqliteException is raised, leaving the default to the caller.
    /// </summary>
    private static async Task<string?> ScalarTextAsync(SqliteConnection c, string sql, long userId, CancellationToken ct)
    {
        try
        {
            await using var cmd = c.CreateCommand();
            cmd.CommandText = sql;
            cmd.Parameters.AddWithValue("$u", userId);
            var r = await cmd.ExecuteScalarAsync(ct).ConfigureAwait(false);
            return r?.ToString();
        }
        catch (SqliteException)
        {
            return null;
        }
    }

    /// <summary>
    /// A default instance has every count 0 and a null BaseCurrency; BuildSections depends on this
    /// for the no-database and failure paths.
    /// </summary>
    private readonly record struct Counts(
        int IncomeSourcesActive,
        int OriginsActive,
        int FundsActive,
        int PurposesActive,
        int Distributions,
        int GoalsActive,
        int Assets,
        int AssetTypesActive,
        int Debts,
        int Habits,
        int CategoriesActive,
        int VaultsActive,
        int PaymentMethodsActive,
        int SuppliersActive,
        int Backups,
        string BaseCurrency);
}
