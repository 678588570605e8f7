namespace Galnovex.Application.ReadModels;

/// <summary>
/// Vista "entiende tu dinero" del asistente de onboarding.
/// </summary>
public sealed class OnboardingWizardBoard
{
    /// <summary>Paso actual (1..12). Determina qué campos se editan.</summary>
    public int Step { get; init; } = 1;

    /// <summary>Total de pasos. Útil para la barra de progreso.</summary>
    public const int TotalSteps = 12;

    /// <summary>Porcentaje de avance del cuestionario.</summary>
    public int ProgressPct => (int)Math.Round((double)(Step / (double)TotalSteps) * 100d);

    /// <summary>Título corto del paso actual.</summary>
    public string StepTitle { get; init; } = "";

    /// <summary>Qué se pregunta.</summary>
    public string StepLead { get; init; } = "";

    /// <summary>Por qué importa la pregunta.</summary>
    public string StepWhy { get; init; } = "";

    /// <summary>Clave del tema de ayuda.</summary>
    public string? HelpTopicKey { get; init; }

    // ---- Perfil ----

    public string ProfileName { get; init; } = "";
    /// <summary>
    /// Profile fields default to an empty string rather than null, so views can bind them without
    /// null checks.
    /// </summary>
    public string ProfileEmail { get; init; } = "";
    public string ProfileCompany { get; init; } = "";

    // ---- País, moneda y conexión ----

    public string Country { get; init; } = "CO";
    /// <summary>
    /// Country and Currency default separately to "CO" and "COP"; nothing here ties them, so
    /// setting only one leaves the other at its default.
    /// </summary>
    public string Currency { get; init; } = "COP";
    /// <summary>
    /// Defaults to false, so a board built without setting it reports no cloud connection.
    /// </summary>
    public bool HasCloudConnection { get; init; }

    // ---- Fuentes de ingreso ----

    public IReadOnlyList<OnboardingNamedItem> IncomeSources { get; init; } = [];

    // ---- Repartición en fondos ----

    public IReadOnlyList<OnboardingFundItem> Funds { get; init; } = [];
    /// <summary>
    /// Keyed by a long id; the empty default lets lookups run without a null check.
    /// </summary>
    public IReadOnlyDictionary<long, decimal> FundPercents { get; init; } = new Dictionary<long, decimal>();
    /// <summary>
    /// Stored rather than computed: it is not derived from FundPercents here, so the two can
    /// disagree if they are built apart.
    /// </summary>
    public decimal DistributionTotal { get; init; }

    // ---- Deudas ----

    public IReadOnlyList<OnboardingDebtItem> Debts { get; init; } = [];

    // ---- Activos ----

    public IReadOnlyList<OnboardingNamedAmountItem> Assets { get; init; } = [];

    // ---- Metas ----

    public IReadOnlyList<OnboardingGoalItem> Goals { get; init; } = [];

    // ---- Gastos recurrentes ----

    public IReadOnlyList<OnboardingExpenseItem> RecurringExpenses { get; init; } = [];

    // ---- Resumen final ----

    public IReadOnlyDictionary<string, string> Summary { get; init; } = new Dictionary<string, string>();
}

/// <summary>Item con nombre e identificador para el asistente.</summary>
public sealed record OnboardingNamedItem(long Id, string Name);

/// <summary>Fondo con nombre y porcentaje sugerido.</summary>
public sealed record OnboardingFundItem(long Id, string Name, decimal DefaultPercentage);

/// <summary>Obligación con su saldo y tasa de interés.</summary>
public sealed record OnboardingDebtItem(long Id, string Creditor, decimal RemainingBalance, decimal InterestRate);

/// <summary>Activo con valor; sirve tanto para ahorros líquidos como para otros activos.</summary>
public sealed record OnboardingNamedAmountItem(long Id, string Name, decimal Amount);

/// <summary>Meta con título, monto objetivo y progreso.</summary>
public sealed record OnboardingGoalItem(long Id, string Title, decimal TargetAmount, decimal CurrentAmount, double ProgressPct);

/// <summary>Gasto fijo recurrente con su frecuencia legible.</summary>
public sealed record OnboardingExpenseItem(
    long Id,
    string Description,
    decimal Amount,
    string FrequencyLabel);

/// <summary>Opción de país para el combo del asistente.</summary>
public sealed record OnboardingCountryOption(string Code, string Flag, string Name, string Currency);
