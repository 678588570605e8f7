/*
 * Builds the application Shell with a single content item, the injected main page under route
 * "main". It also registers named routes for hub, detail and form pages so Shell navigation can
 * push them by name. The routes are registered before the item is added, all within the
 * constructor.
 */
#nullable disable
namespace Galnovex.Mobile;

using Galnovex.Mobile.Views;

public partial class AppShell
{
    /// <summary>
    /// App resolves AppShell from the service container, so MobileMainPage arrives through
    /// constructor injection.
    /// </summary>
    public AppShell(MobileMainPage main)
    {
        InitializeComponent();
        // Routing.RegisterRoute is static, so these names apply process-wide, not just to this
        // shell instance.
        RegisterFormRoutes();

        // The only visible shell item; every other page is reached by pushing one of the
        // registered route names on top of it.
        Items.Add(new ShellContent { Title = "Finty365", Route = "main", Content = main });
    }

    /// <summary>Routes de hub y formularios mobile (páginas detalle/captura).</summary>
    private static void RegisterFormRoutes()
    {
        // Each call maps a route string to a page type; only the type is stored, and no page is
        // built here. A navigation string must match these names exactly.
        Routing.RegisterRoute("mobile-income-form", typeof(MobileIncomeFormPage));
        Routing.RegisterRoute("mobile-expense-form", typeof(MobileExpenseFormPage));
        Routing.RegisterRoute("mobile-vault-movement", typeof(MobileVaultMovementPage));
        Routing.RegisterRoute("mobile-vault-form", typeof(MobileVaultFormPage));
        Routing.RegisterRoute("mobile-fund-form", typeof(MobileFundFormPage));
        Routing.RegisterRoute("mobile-goal-contribution", typeof(MobileGoalContributionPage));
        Routing.RegisterRoute("mobile-goals-list", typeof(MobileGoalsListPage));
        Routing.RegisterRoute("mobile-goal-form", typeof(MobileGoalFormPage));
        Routing.RegisterRoute("mobile-asset-form", typeof(MobileAssetFormPage));
        Routing.RegisterRoute("mobile-assign-capital", typeof(MobileAssignCapitalPage));
        Routing.RegisterRoute("mobile-capital-module", typeof(MobileCapitalModulePage));
        Routing.RegisterRoute("mobile-module-board", typeof(MobileModuleBoardPage));
        Routing.RegisterRoute("mobile-debt-form", typeof(MobileDebtFormPage));
        Routing.RegisterRoute("mobile-debt-payment", typeof(MobileDebtPaymentPage));
        Routing.RegisterRoute("mobile-debts", typeof(MobileDebtsPage));
        Routing.RegisterRoute("mobile-habits", typeof(MobileHabitsPage));
        Routing.RegisterRoute("mobile-habit-form", typeof(MobileHabitFormPage));
        Routing.RegisterRoute("mobile-journal", typeof(MobileJournalPage));
        Routing.RegisterRoute("mobile-journal-form", typeof(MobileJournalFormPage));
        Routing.RegisterRoute("mobile-projects", typeof(MobileProjectsPage));
        Routing.RegisterRoute("mobile-project-form", typeof(MobileProjectFormPage));
        Routing.RegisterRoute("mobile-project-workspace", typeof(MobileProjectWorkspacePage));
        Routing.RegisterRoute("mobile-account", typeof(MobileAccountPage));
        Routing.RegisterRoute("mobile-appearance-settings", typeof(MobileAppearanceSettingsPage));
        Routing.RegisterRoute("mobile-currency-settings", typeof(MobileCurrencySettingsPage));
        Routing.RegisterRoute("mobile-backups", typeof(MobileBackupsPage));
        Routing.RegisterRoute("mobile-mirror-map", typeof(MobileMirrorMapPage));
        Routing.RegisterRoute("mobile-setup-catalog-form", typeof(MobileSetupCatalogFormPage));
        Routing.RegisterRoute("mobile-financial-purposes", typeof(MobileFinancialPurposesPage));
        Routing.RegisterRoute("mobile-financial-origins", typeof(MobileFinancialOriginsPage));
        Routing.RegisterRoute("mobile-payment-methods", typeof(MobilePaymentMethodsPage));
        Routing.RegisterRoute("mobile-asset-types", typeof(MobileAssetTypesPage));
        Routing.RegisterRoute("mobile-categories", typeof(MobileCategoriesPage));
        Routing.RegisterRoute("mobile-suppliers", typeof(MobileSuppliersPage));
        Routing.RegisterRoute("mobile-executive-reports", typeof(MobileExecutiveReportsPage));
        Routing.RegisterRoute("mobile-diagnosis", typeof(MobileDiagnosisPage));
        Routing.RegisterRoute("mobile-ceo-advisor", typeof(MobileCeoAdvisorPage));
        Routing.RegisterRoute("mobile-settings", typeof(MobileSettingsPage));
        Routing.RegisterRoute("mobile-money-vaults", typeof(MobileMoneyVaultsPage));
        Routing.RegisterRoute("mobile-voice-quick-entry", typeof(MobileVoiceQuickEntryPage));
        // Last registration; a new page needs its own line here before navigation to its name can
        // resolve.
        Routing.RegisterRoute("mobile-play-desktop-license", typeof(MobilePlayDesktopLicensePage));
    }
}
