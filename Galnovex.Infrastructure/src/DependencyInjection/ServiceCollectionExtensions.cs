/*
 * Registers the application's services with the dependency injection container, for either the
 * desktop or the mobile data locations. Both public entry points only choose an IAppDataPaths
 * implementation and pass it to AddGalnovexCore, which registers everything else. Stores, engines,
 * renderers and sessions become singletons, use cases become transient, and the remote API clients
 * become typed HttpClient registrations. The chosen paths object is shared: it is registered for
 * injection and also read directly to place the Serilog log files. Call one entry point once,
 * before the service provider is built.
 */
using System;
using System.IO;
using System.Net.Http;
using Galnovex.Application.Import;
using Galnovex.Application.Abstractions;
using Galnovex.Application.DeviceLink;
using Galnovex.Application.UseCases;
using Galnovex.Core;
using Galnovex.Domain.Finance;
using Galnovex.Infrastructure.Commerce;
using Galnovex.Infrastructure.Licensing;
using Galnovex.Infrastructure.Persistence;
using Galnovex.Infrastructure.Reporting;
using Galnovex.Infrastructure.Updates;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Events;

namespace Galnovex.Infrastructure.DependencyInjection;

/// <summary>
/// Registro de infraestrutura: ficheiros locais, SQLite, Clock, IDs.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <inheritdoc cref="AddGalnovexCore" />
    public static IServiceCollection AddGalnovexInfrastructure(this IServiceCollection services)
    {
        // Desktop entry point: the only difference from the mobile path is the WindowsAppDataPaths
        // instance, so every registration below is identical on both platforms.
        return AddGalnovexCore(services, new WindowsAppDataPaths());
    }

    /// <summary>
    /// Registo no Android com os caminhos de dados próprios da aplicação móvel.
    /// </summary>
    /// <param name="packagedDesktopSeedPath">
    /// Ficheiro de base de dados embutido no pacote, usado como semente.
    /// </param>
    public static IServiceCollection AddGalnovexMobileInfrastructure(
        this IServiceCollection services,
        string? packagedDesktopSeedPath = null,
        string? packagedSchemaDonorPath = null) =>
        AddGalnovexCore(services, new MobileAppDataPaths(null, packagedDesktopSeedPath, packagedSchemaDonorPath));

    /// <summary>
    /// Registers Infrastructure services.
    /// </summary>
    private static IServiceCollection AddGalnovexCore(IServiceCollection services, IAppDataPaths paths)
    {
        // Singleton clock, so every consumer in one process reads time from the same instance.
        services.AddSingleton<IClock, SystemClock>();

        // Registers an existing instance, so the container never constructs or replaces it. The
        // generic argument is inferred from the parameter type, so it is resolvable as
        // IAppDataPaths, not as its concrete class.
        services.AddSingleton(paths);
        // Registered only under its concrete type; consumers must request SqliteConnectionFactory
        // itself.
        services.AddSingleton<SqliteConnectionFactory>();

        services.AddSingleton<ILedgerUserId, SqliteLedgerUserId>();
        services.AddSingleton<ILegacyFinanceReadStore, SqliteLegacyFinanceReadStore>();
        // The concrete store is registered first so the factory below can resolve it. Resolving
        // SqliteModuleListStore directly returns that same inner singleton without the wrapper.
        services.AddSingleton<SqliteModuleListStore>();
        // Decorator registration: anyone asking for IModuleListStore gets one
        // LocalizingModuleListStore that wraps the singleton SqliteModuleListStore.
        services.AddSingleton<IModuleListStore>(sp =>
            new LocalizingModuleListStore(sp.GetRequiredService<SqliteModuleListStore>()));
        services.AddSingleton<ISetupCatalogStore, SqliteSetupCatalogStore>();
        services.AddSingleton<IExpenseSupplierLinkStore, SqliteExpenseSupplierLinkStore>();
        services.AddSingleton<IProjectResponsibleCatalog, SqliteProjectResponsibleCatalog>();
        services.AddSingleton<ISnapshotAggregateStore, SqliteSnapshotAggregateStore>();
        services.AddSingleton<IFinancialMutationStore, SqliteFinancialMutationStore>();
        services.AddSingleton<IFinancialEngine, FinancialEngine>();
        services.AddSingleton<OfficialCatalogSeeder>();

        // Use cases are transient, so each resolution builds a new instance. A singleton that took
        // one of them in its constructor would keep that single instance for the life of the
        // container.
        services.AddTransient<GetDashboardSnapshot>();
        services.AddTransient<LoadDashboardKpis>();
        services.AddTransient<LoadLiveDashboard>();
        services.AddTransient<AnalyzeCeo>();
        services.AddTransient<Diagnose>();
        services.AddTransient<RecalculateEngine>();
        services.AddTransient<LoadModuleList>();
        services.AddTransient<LoadDebtPaymentForm>();
        services.AddTransient<RegisterDebtPayment>();
        services.AddTransient<SaveCapitalFund>();
        services.AddTransient<DeleteCapitalFund>();
        services.AddTransient<RestoreCapitalFund>();
        services.AddTransient<AssignCapital>();
        services.AddTransient<SaveAsset>();
        services.AddTransient<ToggleAssetArchive>();
        services.AddTransient<DeleteAsset>();
        services.AddTransient<SaveAssetType>();
        services.AddTransient<SaveExpenseCatalog>();
        services.AddTransient<SaveSetupCatalog>();
        services.AddTransient<SaveGoal>();
        services.AddTransient<SaveHabit>();
        services.AddTransient<ToggleHabitToday>();
        services.AddTransient<SaveJournalEntry>();
        services.AddTransient<SaveProject>();
        services.AddTransient<LoadProjectWorkspace>();
        services.AddTransient<RegisterProjectPayment>();
        services.AddTransient<UpdateProjectPayment>();

        // The report store and PDF renderer are shared singletons, while the load and export use
        // cases that consume them are rebuilt on each resolution.
        services.AddSingleton<IExecutiveReportStore, SqliteExecutiveReportStore>();
        services.AddSingleton<IExecutiveReportDocumentRenderer, QuestPdfExecutiveReportRenderer>();
        services.AddTransient<LoadExecutiveReport>();
        services.AddTransient<ExportExecutiveReport>();

        services.AddSingleton<IDiagnosisBoardStore, SqliteDiagnosisBoardStore>();
        services.AddTransient<LoadDiagnosisBoard>();
        services.AddTransient<ExportDiagnosisReport>();
        services.AddTransient<LoadHelpCenter>();

        services.AddSingleton<ICeoAdvisorStore, SqliteCeoAdvisorStore>();
        services.AddTransient<LoadCeoAdvisorBoard>();
        services.AddTransient<AcceptCeoOpportunity>();
        services.AddTransient<DismissCeoOpportunity>();

        services.AddSingleton<ISettingsMasterStore, SqliteSettingsMasterStore>();
        services.AddTransient<LoadSettingsMaster>();
        services.AddSingleton<IInitialSetupReadinessStore, SqliteInitialSetupReadinessStore>();
        services.AddTransient<LoadInitialSetupReadiness>();

        services.AddSingleton<IProjectChangeNotifier, ProjectChangeNotifier>();

        services.AddSingleton<ICloudSyncStore, SqliteCloudSyncStore>();
        services.AddSingleton<IBackupsStore, SqliteBackupsStore>();
        services.AddTransient<LoadBackupsBoard>();
        services.AddTransient<LoadShellSyncStatus>();
        services.AddTransient<CreateLocalBackup>();
        services.AddTransient<SaveLocalBackupSettings>();
        services.AddTransient<SaveCloudExperienceSettings>();
        services.AddTransient<DeleteBackupArchive>();
        services.AddTransient<ValidateBackupArchive>();
        services.AddTransient<InspectBackupArchive>();
        services.AddTransient<ConnectLocalFolder>();
        services.AddTransient<DisconnectCloudProvider>();
        services.AddTransient<RestoreLocalBackup>();

        services.AddSingleton<ICurrencyService, SqliteCurrencyService>();
        services.AddTransient<LoadCurrencyBoard>();
        services.AddTransient<SaveCurrencySettings>();
        services.AddTransient<SaveManualExchangeRate>();
        services.AddTransient<RefreshExchangeRates>();

        services.AddSingleton<IAppearanceStore, SqliteAppearanceStore>();
        services.AddSingleton<IUiPreferencesStore, SqliteUiPreferencesStore>();
        services.AddTransient<LoadAppearanceBoard>();
        services.AddTransient<SaveAppearancePreferences>();
        services.AddTransient<LoadProjectsPeriodPreferences>();
        services.AddTransient<SaveProjectsPeriodPreferences>();

        services.AddSingleton<IMoneyVaultStore, SqliteMoneyVaultStore>();
        services.AddTransient<LoadMoneyVaultsBoard>();
        services.AddTransient<SaveMoneyVault>();
        services.AddTransient<DeleteMoneyVault>();
        services.AddTransient<ToggleMoneyVaultArchive>();
        services.AddTransient<MoveMoneyVaultSort>();
        services.AddTransient<RecordMoneyVaultMovement>();
        services.AddTransient<AlignMoneyVaultReserves>();
        services.AddTransient<LoadMoneyVaultHistory>();

        services.AddSingleton<IAccountStore, SqliteAccountStore>();
        services.AddTransient<LoadAccountBoard>();
        services.AddTransient<SaveAccountProfile>();
        services.AddTransient<SaveAccountPreferences>();
        services.AddTransient<ChangeAccountPassword>();
        services.AddTransient<LogoutOtherAccountSessions>();
        services.AddTransient<ExportAccountData>();
        services.AddTransient<DeleteAccount>();
        services.AddTransient<LoadShellUser>();

        // Galnovex.Application.Localization is not among the using directives, so these two types
        // are written with full namespace names.
        services.AddSingleton<Galnovex.Application.Localization.IGalnovexLocalizer, Galnovex.Application.Localization.GalnovexLocalizer>();
        // Registered only as its concrete type, with no interface.
        services.AddSingleton<Galnovex.Application.Localization.UiLocaleBootstrap>();

        // The auth session is file-backed and the auth store is SQLite-backed; both are single
        // shared instances.
        services.AddSingleton<IAuthSession, FileAuthSession>();
        services.AddSingleton<IAuthStore, SqliteAuthStore>();
        services.AddTransient<RegisterUser>();
        services.AddTransient<LoginUser>();
        services.AddTransient<LoginViaDeviceLink>();
        services.AddTransient<ResetPasswordWithRecoveryKey>();
        services.AddTransient<InitializeDeviceLinkCloudSync>();
        services.AddTransient<LogoutUser>();
        services.AddTransient<CompleteUserInitialSetup>();

        services.AddSingleton<IOnboardingWizardStore, SqliteOnboardingWizardStore>();
        services.AddTransient<LoadOnboardingWizard>();
        services.AddTransient<PersistOnboardingWizardStep>();
        services.AddTransient<FinishOnboardingWizard>();
        services.AddTransient<ResolveAuthLaunch>();

        services.AddTransient<ParseMovementImport>();
        services.AddTransient<ConfirmMovementImport>();
        services.AddTransient<AnalyzeFinancialHistoryFile>();
        services.AddTransient<FinancialHistoryImportService>();
        services.AddTransient<ExportModuleReport>();
        services.AddSingleton<IModuleTablePdfRenderer, ModuleTablePdfRenderer>();
        services.AddSingleton<IModuleWorkbookWriter, ModuleWorkbookWriter>();
        services.AddSingleton<IExecutiveReportWorkbookWriter, ExecutiveReportWorkbookWriter>();
        services.AddSingleton<IMovementListPdfRenderer, MovementListPdfRenderer>();
        services.AddSingleton<IPdfTextExtractor, PdfPigTextExtractor>();
        services.AddSingleton<IXlsxTableReader, OpenXmlXlsxTableReader>();
        // Concrete-only singleton, so it must be requested as DeviceLinkService.
        services.AddSingleton<DeviceLinkService>();

        // Typed client: the interface resolves to a transient LicensingApiClient whose HttpClient
        // comes from IHttpClientFactory. This lambda runs each time such a client is created.
        // ResolveBaseUrl must return an absolute URL, because new Uri(string) throws on a relative
        // one.
        services.AddHttpClient<ILicensingApiClient, LicensingApiClient>(client =>
        {
            client.BaseAddress = new System.Uri(LicensingApiClient.ResolveBaseUrl());
            client.Timeout = TimeSpan.FromSeconds(20);
        });
        // The trial client targets the same base URL and the same 20-second timeout as the
        // licensing client, but it is configured separately, so changing one lambda leaves the
        // other unchanged.
        services.AddHttpClient<ITrialApiClient, TrialApiClient>(client =>
        {
            client.BaseAddress = new System.Uri(LicensingApiClient.ResolveBaseUrl());
            client.Timeout = TimeSpan.FromSeconds(20);
        });
        // Only a timeout is set. Without a BaseAddress, HttpClient rejects relative request URIs,
        // so this client's requests need absolute addresses.
        services.AddHttpClient<IUpdateApiClient, UpdateApiClient>(client =>
        {
            client.Timeout = TimeSpan.FromSeconds(20);
        });
        // Landing clients get 25 seconds, compared with 20 for the licensing, trial and update
        // clients.
        services.AddHttpClient<ILandingPlayApiClient, LandingPlayApiClient>(client =>
        {
            client.BaseAddress = new System.Uri(LandingPlayApiClient.ResolveBaseUrl());
            client.Timeout = TimeSpan.FromSeconds(25);
        });
        // The same LandingPlayApiClient class is registered under a second interface as a separate
        // typed client. The two interfaces resolve to different instances, each configured by its
        // own lambda, and those lambdas currently set identical values.
        services.AddHttpClient<ILandingProductOfferClient, LandingPlayApiClient>(client =>
        {
            client.BaseAddress = new System.Uri(LandingPlayApiClient.ResolveBaseUrl());
            client.Timeout = TimeSpan.FromSeconds(25);
        });
        // Update-check state is kept in a file rather than SQLite. CheckForAppUpdate is transient,
        // while GalnovexUpdateService is a single shared instance.
        services.AddSingleton<IUpdateCheckStateStore, FileUpdateCheckStateStore>();
        services.AddTransient<CheckForAppUpdate>();
        services.AddSingleton<IUpdateService, GalnovexUpdateService>();
        // License and trial sessions are file-backed, while trial progress and the activity probe
        // are SQLite-backed; all four are singletons.
        services.AddSingleton<ILicenseSessionStore, FileLicenseSessionStore>();
        services.AddSingleton<ITrialSessionStore, FileTrialSessionStore>();
        services.AddSingleton<ITrialProgressStore, SqliteTrialProgressStore>();
        services.AddSingleton<IFinancialActivityProbe, SqliteFinancialActivityProbe>();
        services.AddTransient<ActivateProductLicense>();
        services.AddTransient<EnsureLicenseGate>();
        services.AddTransient<StartProductTrial>();
        services.AddTransient<RefreshTrialStatus>();
        services.AddTransient<EnsureProductAccess>();
        services.AddTransient<RecordTrialAnalyticsEvent>();
        services.AddTransient<SyncTrialSessionOnLaunch>();
        services.AddTransient<BuildTrialJourneyInsight>();
        services.AddTransient<BuildTrialConversionContent>();
        services.AddTransient<BuildTrialStatusDisplay>();
        services.AddTransient<LoadLicenseDevices>();
        services.AddTransient<DeactivateLicenseDevice>();
        services.AddTransient<RegisterLinkedDeviceSeat>();
        services.AddTransient<ActivateLicenseFromDeviceLink>();

        // AddLogging runs this lambda immediately during registration, not when logging is first
        // resolved. The static Log.Logger is therefore assigned here, and calling this method a
        // second time replaces it.
        services.AddLogging(builder =>
        {
            // The global minimum of Information drops Debug and Verbose events before they reach
            // the sink, so the sink's Verbose restriction lets through everything above that
            // level. With daily rolling, the date is inserted after the hyphen in galnovex-.log.
            // The size limit is 1,073,741,824 bytes, which is 1024³ (1 GiB) per file. With no
            // rollOnFileSizeLimit, writing to that file stops at the limit until the next day's
            // file starts. Only the 31 newest files are kept, and older ones are deleted.
            Log.Logger = new LoggerConfiguration()
                .MinimumLevel.Information()
                .WriteTo.File(
                    Path.Combine(paths.LogsDirectory, "galnovex-.log"),
                    LogEventLevel.Verbose,
                    rollingInterval: Serilog.RollingInterval.Day,
                    fileSizeLimitBytes: 1_073_741_824L,
                    retainedFileCountLimit: 31)
                .CreateLogger();
            // Removes the default providers, so only Serilog receives log events. Clearing must
            // come before AddSerilog, or it would remove Serilog as well.
            builder.ClearProviders();
            // With dispose: true, the provider disposes Log.Logger when the service provider is
            // disposed, which flushes pending file writes.
            builder.AddSerilog(dispose: true);
        });

        // Returns the same collection so registration calls can be chained.
        return services;
    }
}
