/*
 * String constants naming the mobile screens that registry entries point desktop routes at, plus
 * three "__tab:" values that denote Shell tabs instead of windows. MapDesktopRoute only forwards
 * to the registry and returns the first matching module's mobile route, e.g. "incomes" gives
 * "__tab:movements", while "more" or an unknown route gives null.
 */
namespace Galnovex.Mobile.Shared.Navigation;

/// <summary>
/// Rutas Shell/DataTemplate de la app móvil.
/// </summary>
public static class MobileRoutes
{
    public const string IncomeForm = "mobile-income-form";
    public const string ExpenseForm = "mobile-expense-form";
    public const string VaultMovement = "mobile-vault-movement";
    public const string VaultForm = "mobile-vault-form";
    public const string FundForm = "mobile-fund-form";
    public const string GoalContribution = "mobile-goal-contribution";
    public const string GoalsList = "mobile-goals-list";
    public const string GoalForm = "mobile-goal-form";
    public const string AssetForm = "mobile-asset-form";
    public const string AssignCapital = "mobile-assign-capital";
    public const string CapitalModule = "mobile-capital-module";
    /// <summary>
    /// ModuleBoard is shared by the assets, asset-items, liabilities, income-sources and help
    /// registry entries, so this route alone does not identify which module opened it.
    /// </summary>
    public const string ModuleBoard = "mobile-module-board";
    public const string DebtForm = "mobile-debt-form";
    public const string DebtPayment = "mobile-debt-payment";
    public const string DebtsList = "mobile-debts";
    public const string HabitsModule = "mobile-habits";
    public const string HabitForm = "mobile-habit-form";
    public const string JournalModule = "mobile-journal";
    public const string JournalForm = "mobile-journal-form";
    public const string ProjectsModule = "mobile-projects";
    public const string ProjectForm = "mobile-project-form";
    public const string ProjectWorkspace = "mobile-project-workspace";
    public const string Account = "mobile-account";
    public const string AppearanceSettings = "mobile-appearance-settings";
    public const string CurrencySettings = "mobile-currency-settings";
    public const string Backups = "mobile-backups";
    public const string MirrorMap = "mobile-mirror-map";
    public const string SetupCatalogForm = "mobile-setup-catalog-form";
    public const string FinancialPurposes = "mobile-financial-purposes";
    public const string FinancialOrigins = "mobile-financial-origins";
    public const string PaymentMethods = "mobile-payment-methods";
    public const string AssetTypes = "mobile-asset-types";
    public const string Categories = "mobile-categories";
    public const string Suppliers = "mobile-suppliers";
    public const string ExecutiveReports = "mobile-executive-reports";
    public const string Diagnosis = "mobile-diagnosis";
    public const string CeoAdvisor = "mobile-ceo-advisor";
    public const string Settings = "mobile-settings";
    /// <summary>
    /// This is the mobile route of both registry entries for "money-vaults", the one in Acciones
    /// and the one in Sistema.
    /// </summary>
    public const string MoneyVaults = "mobile-money-vaults";
    public const string VoiceQuickEntry = "mobile-voice-quick-entry";
    public const string PlayDesktopLicense = "mobile-play-desktop-license";

    /// <summary>Pestañas del Shell; no son rutas de ventana.</summary>
    public const string TabMovements = "__tab:movements";
    /// <summary>
    /// The Principal registry entries spell these values as literals, so a change here must be
    /// mirrored there; TabMovements is also shared by the incomes and expenses entries.
    /// </summary>
    public const string TabFunds = "__tab:funds";
    public const string TabHome = "__tab:home";

    /// <summary>Ruta Shell para un módulo de escritorio; null = pendiente o inexistente.</summary>
    public static string? MapDesktopRoute(string desktopRoute) =>
        MobileModuleRegistry.MapDesktopRoute(desktopRoute);
}
