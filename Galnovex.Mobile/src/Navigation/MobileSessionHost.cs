/*
 * Decides which root page the app window shows across the session lifecycle and runs the sync work
 * tied to it. Startup resolves the auth decision, then shows the welcome, post-auth choice,
 * onboarding, trial, license or main shell page. Each switch replaces the window's whole page
 * through SetRoot. Per-user flags in Preferences remember that the post-auth data choice is
 * settled. The sleep, resume and close hooks run backup and cloud sync and swallow their failures
 * so that navigation is not blocked.
 */
using Galnovex.Application.Abstractions;
using Galnovex.Application.DeviceLink;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Views;
using Galnovex.Mobile.Views.Auth;
using Galnovex.Sync;
using Galnovex.Infrastructure.Persistence;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Graphics;
using Microsoft.Data.Sqlite;

namespace Galnovex.Mobile.Navigation;

/// <summary>
/// Root session host: welcome (NavigationPage without back) → login/register → Shell NavigationPage with main menu → modules.
/// </summary>
public sealed class MobileSessionHost
{
    private readonly IServiceProvider _services;
    /// <summary>
    /// Set by Attach; if it is never set, SetRoot falls back to the app's first window.
    /// </summary>
    private Window? _window;
    private readonly object _resumeGate = new();
    /// <summary>
    /// Time of the last accepted resume sync. Starting at MinValue lets the first resume through.
    /// </summary>
    private DateTime _lastResumeSyncUtc = DateTime.MinValue;

    public MobileSessionHost(IServiceProvider services)
    {
        _services = services;
    }

    public void Attach(Window window) => _window = window;

    /// <summary>Detecta si ya existe usuario/sesión y decide qué mostrar al abrir.</summary>
    public async Task<AuthLaunchDecision> ResolveAsync(CancellationToken ct = default)
    {
        var resolve = _services.GetRequiredService<ResolveAuthLaunch>();
        return await resolve.ExecuteAsync(ct).ConfigureAwait(true);
    }

    /// <summary>Usuario sin sesión (o quiere entrar con otra cuenta).</summary>
    public Task ShowAuthAsync(AuthLaunchDecision? decision = null, CancellationToken ct = default)
    {
        SetRoot(CreateWelcomeRoot());
        return Task.CompletedTask;
    }

    /// <summary>Sesión válida: menú principal + sync de fondo (no bloquea UI).</summary>
    public void ShowMain()
    {
        // The shell replaces any previous root, and sync starts only after the main UI is in
        // place.
        SetRoot(_services.GetRequiredService<AppShell>());
        StartBackgroundBackupSync();
        // Runs fire-and-forget on the thread pool so trial session sync does not delay the menu;
        // its exceptions are discarded.
        _ = Task.Run(async () =>
        {
            try
            {
                await _services.GetRequiredService<SyncTrialSessionOnLaunch>().ExecuteAsync().ConfigureAwait(false);
            }
            catch
            {
                /* non-blocking */
            }
        });
    }

    /// <summary>Tras login/registro, elige importar del último respaldo o empezar limpio.</summary>
    public void ShowPostAuthChoice()
    {
        SetRoot(CreatePostAuthChoiceRoot());
    }

    /// <summary>Trial sin licencia: progreso + activar o comprar.</summary>
    public void ShowTrialContinuation()
    {
        SetRoot(CreateTrialContinuationRoot());
    }

    /// <summary>Servidor local apagado: sin licencia esperando conexión.</summary>
    public void ShowProductAccess()
    {
        SetRoot(CreateProductAccessRoot());
    }

    /// <summary>Asistente uno-a-uno de ingresos y gastos fijos.</summary>
    public void ShowOnboardingWizard()
    {
        SetRoot(CreateOnboardingWizardRoot());
    }

    /// <summary>Cuenta nueva (registro): abre el asistente explícitamente.</summary>
    public Task EnterAfterAuthAsync(long userId, bool openOnboardingWizard = false,
        CancellationToken ct = default)
    {
        // A new install without financial data first chooses between starting fresh and restoring.
        if (NeedsPostAuthDataSetup(userId))
        {
            // The data-setup choice takes precedence over the wizard flag, so a newly registered
            // user on an empty install sees the choice first.
            ShowPostAuthChoice();
            return Task.CompletedTask;
        }

        if (openOnboardingWizard)
        {
            ShowOnboardingWizard();
            return Task.CompletedTask;
        }

        ShowMain();
        return Task.CompletedTask;
    }

    /// <summary>Vinculación por código: equipo nuevo siempre necesita cargar la base del cloud antes del Login.</summary>
    public async Task EnterAfterDeviceLinkAsync(long userId, CancellationToken ct = default)
    {
        // Marked first so that NeedsPostAuthDataSetup will not send this user to the
        // restore-or-fresh choice later.
        MarkPostAuthChoiceDone(userId);
        SetRoot(CreateDeviceLinkSyncRoot());
        // The sync page stays on screen until this call returns.
        await EnsureLinkedCloudBootstrapAsync(userId, ct).ConfigureAwait(true);
        // El usuario ya eligió datos en Desktop — no preguntar importar/empezar limpio.
        ShowMain();
    }

    /// <summary>Último respaldo principal o vacío listo para offline-first.</summary>
    public async Task EnsureLinkedCloudBootstrapAsync(long userId, CancellationToken ct = default)
    {
        // A registered bootstrap service takes over entirely, and its exceptions are not caught
        // here.
        var bootstrap = _services.GetService<ILinkedDeviceCloudBootstrap>();
        if (bootstrap is not null)
        {
            await bootstrap.TryBootstrapAsync(userId, ct).ConfigureAwait(true);
            return;
        }

        try
        {
            var init = await _services.GetRequiredService<InitializeDeviceLinkCloudSync>()
                .ExecuteAsync(userId, ct)
                .ConfigureAwait(true);
            // The outcome is kept per user in Preferences instead of being thrown: a summary, or
            // an ERROR-prefixed message on failure. Device linking then moves on to the main shell
            // either way.
            Preferences.Default.Set($"galnovex.mobile.device_link_cloud.{userId}", init.ToSummary());
        }
        catch (Exception ex)
        {
            Preferences.Default.Set($"galnovex.mobile.device_link_cloud.{userId}", "ERROR:" + ex.Message);
        }
    }

    public void MarkPostAuthChoiceDone(long userId) =>
        Preferences.Default.Set(PostAuthKey(userId), true);

    public bool HasCompletedPostAuthChoice(long userId) =>
        Preferences.Default.Get(PostAuthKey(userId), false);

    /// <summary>
    /// Instalación nueva o sin datos financieros → elegir restaurar o empezar limpio tras el login.
    /// </summary>
    public bool NeedsPostAuthDataSetup(long userId)
    {
        // Non-positive ids and users who already settled the choice skip the setup screen.
        // Example: for user 7, after MarkPostAuthChoiceDone(7), this returns false without
        // touching the database.
        if (userId <= 0 || HasCompletedPostAuthChoice(userId))
            return false;

        // The device is linked to this same signed-in user, so the choice is recorded as done.
        if (DeviceLink.GetLinkedProfile() is { } linked && linked.UserId == userId && Session.UserId == userId)
        {
            MarkPostAuthChoiceDone(userId);
            return false;
        }

        // Existing records also settle the choice permanently, so the database is queried only
        // until the flag is stored.
        if (HasFinancialData(userId))
        {
            MarkPostAuthChoiceDone(userId);
            return false;
        }

        return true;
    }

    public bool HasFinancialData(long userId)
    {
        try
        {
            var factory = _services.GetRequiredService<SqliteConnectionFactory>();
            // A missing database file counts as no data, and no connection is opened.
            if (!factory.DatabaseExists)
                return false;

            using var conn = factory.OpenReadOnly();
            using var cmd = conn.CreateCommand();
            // Adds up the user's row counts across five tables. One income and nothing elsewhere
            // gives 1, which counts as data.
            cmd.CommandText = """
SELECT
  (SELECT COUNT(*) FROM incomes WHERE user_id = $u)
+ (SELECT COUNT(*) FROM expenses WHERE user_id = $u)
+ (SELECT COUNT(*) FROM debts WHERE user_id = $u)
+ (SELECT COUNT(*) FROM capital_funds WHERE user_id = $u)
+ (SELECT COUNT(*) FROM money_vaults WHERE user_id = $u);
""";
            cmd.Parameters.AddWithValue("$u", userId);
            // A null scalar is treated as zero.
            var total = Convert.ToInt64(cmd.ExecuteScalar() ?? 0L);
            return total > 0;
        }
        catch (SqliteException)
        {
            // Migración aún no aplicada (ej. tabla vaults inexistente): sin datos financieros utilizables.
            return false;
        }
        catch (Exception)
        {
            // Any other failure also reads as no data, which makes NeedsPostAuthDataSetup show the
            // setup choice.
            return false;
        }
    }

    /// <summary>Instalación nueva: crea una base limpia y conserva solo las cuentas locales.</summary>
    public void StartFreshFinancialData()
    {
        var paths = _services.GetRequiredService<IAppDataPaths>();
        CleanInstallBootstrap.WipeFinancialDataPreservingUsers(paths.DatabasePath);
    }

    /// <summary>
    /// Resolved from the container on every access rather than cached.
    /// </summary>
    public Galnovex.Application.DeviceLink.DeviceLinkService DeviceLink =>
        _services.GetRequiredService<Galnovex.Application.DeviceLink.DeviceLinkService>();

    public IAuthSession Session => _services.GetRequiredService<IAuthSession>();

    /// <summary>
    /// Raíz de navegación con pila explícita: las páginas interiores pueden retroceder sin cerrar la app.
    /// </summary>
    public static Page CreateWelcomeRoot()
    {
        var welcome = new MobileWelcomePage();
        var nav = new NavigationPage(welcome)
        {
            BarBackgroundColor = Color.FromArgb("#F3F4F6"),
            BarTextColor = Color.FromArgb("#111827"),
        };
        return nav;
    }

    /// <summary>Asistente de activación de producto.</summary>
    public static Page CreateProductAccessRoot()
    {
        var nav = new NavigationPage(new MobileLicenseActivationPage())
        {
            BarBackgroundColor = Color.FromArgb("#F3F4F6"),
            BarTextColor = Color.FromArgb("#111827"),
        };
        return nav;
    }

    /// <summary>
    /// Each root factory builds a fresh page inside a new NavigationPage with the same bar colours,
    /// so switching roots never reuses an earlier navigation stack.
    /// </summary>
    public static Page CreateTrialContinuationRoot()
    {
        var nav = new NavigationPage(new MobileTrialContinuationPage())
        {
            BarBackgroundColor = Color.FromArgb("#F3F4F6"),
            BarTextColor = Color.FromArgb("#111827"),
        };
        return nav;
    }

    /// <summary>Bloquea si no hay acceso; true si la app puede abrirse.</summary>
    public async Task<bool> EnsureProductAccessAsync(CancellationToken ct = default)
    {
        var use = _services.GetRequiredService<EnsureProductAccess>();
        var result = await use.ExecuteAsync(ct).ConfigureAwait(true);
        if (result.Allowed)
            return true;

        // Only an expired trial replaces the root with the trial page and reports false.
        if (result.Mode == ProductAccessMode.TrialExpired)
        {
            SetRoot(CreateTrialContinuationRoot());
            return false;
        }

        return true;
    }

    public static Page CreatePostAuthChoiceRoot()
    {
        var nav = new NavigationPage(new MobilePostAuthChoicePage())
        {
            BarBackgroundColor = Color.FromArgb("#F3F4F6"),
            BarTextColor = Color.FromArgb("#111827"),
        };
        return nav;
    }

    public static Page CreateDeviceLinkSyncRoot()
    {
        var nav = new NavigationPage(new MobileDeviceLinkSyncPage())
        {
            BarBackgroundColor = Color.FromArgb("#F3F4F6"),
            BarTextColor = Color.FromArgb("#111827"),
        };
        return nav;
    }

    public static Page CreateOnboardingWizardRoot()
    {
        var nav = new NavigationPage(new MobileOnboardingWizardPage())
        {
            BarBackgroundColor = Color.FromArgb("#F3F4F6"),
            BarTextColor = Color.FromArgb("#111827"),
        };
        return nav;
    }

    public void StartBackgroundBackupSync()
    {
        try
        {
            // A failure to start background sync is ignored so screen changes and resume handling
            // carry on.
            _services.GetRequiredService<Galnovex.Sync.BackupSyncHostService>().Start();
        }
        catch
        {
            /* non-blocking */
        }
    }

    public async Task RunBackupSyncOnCloseAsync()
    {
        try
        {
            // Runs without the UI context; errors are swallowed so closing is not interrupted.
            await _services.GetRequiredService<Galnovex.Sync.BackupSyncHostService>()
                .RunOnCloseAsync()
                .ConfigureAwait(false);
        }
        catch
        {
            /* non-blocking */
        }
    }

    public async Task RunOnSleepSyncAsync(CancellationToken ct = default)
    {
        // With no signed-in user there is nothing to back up or sync.
        if (Session.UserId is null or <= 0)
            return;
        try
        {
            var userId = await ResolveLedgerUserIdAsync(ct).ConfigureAwait(false);
            var settings = await _services.GetRequiredService<ICloudSyncStore>().GetOrCreateSettingsAsync(userId, ct)
                .ConfigureAwait(false);
            // A local backup is taken only when the settings record unsynced changes.
            if (settings.DirtyAt is not null)
                await _services.GetRequiredService<IBackupsStore>()
                    .CreateLocalBackupAsync(userId, type: "automatic", notes: "Copia al pausar la aplicación", ct: ct)
                    .ConfigureAwait(false);
            // A cloud upload is attempted, when due, in any mode except local, independently of
            // the backup step.
            if (settings.Mode != "local")
                await _services.GetRequiredService<ICloudSyncService>().SyncIfDueAsync(forceUpload: false, ct)
                    .ConfigureAwait(false);
        }
        catch
        {
            /* non-blocking */
        }
    }

    public async Task RunResumeSyncAsync(CancellationToken ct = default)
    {
        if (Session.UserId is null or <= 0)
            return;
        // Resume events less than three seconds apart run sync once. With a run at 10.0 s, a
        // resume at 12.5 s returns here and one at 13.5 s proceeds. The timestamp is set before
        // syncing, so a failed run still counts toward the three seconds.
        lock (_resumeGate)
        {
            if ((DateTime.UtcNow - _lastResumeSyncUtc).TotalSeconds < 3)
                return;
            _lastResumeSyncUtc = DateTime.UtcNow;
        }
        try
        {
            StartBackgroundBackupSync();
            var userId = await ResolveLedgerUserIdAsync(ct).ConfigureAwait(false);
            var settings = await _services.GetRequiredService<ICloudSyncStore>().GetOrCreateSettingsAsync(userId, ct)
                .ConfigureAwait(false);
            // Local-only mode skips the remote pull.
            if (settings.Mode == "local")
                return;
            // Pulls only when the remote copy is newer, with conflict prompting turned off.
            await _services.GetRequiredService<ICloudSyncService>()
                .PullIfRemoteNewerAsync(userId, promptConflictIfLocalDirty: false, ct)
                .ConfigureAwait(false);
        }
        catch
        {
            /* non-blocking */
        }
    }

    private async Task<long> ResolveLedgerUserIdAsync(CancellationToken ct)
    {
        // The ledger user id service is optional. Without it the session user is used, or 1 when
        // the session has none.
        var ledger = _services.GetService<ILedgerUserId>();
        if (ledger is not null)
            return await ledger.ResolveAsync(ct).ConfigureAwait(false);
        return Session.UserId ?? 1L;
    }

    private void SetRoot(Page page)
    {
        // Fallback for when Attach was not called.
        if (_window is null)
        {
            var app = Microsoft.Maui.Controls.Application.Current;
            _window = app?.Windows.FirstOrDefault();
        }

        // With no window available, the page change is dropped silently.
        if (_window is null)
            return;

        _window.Page = page;
    }

    /// <summary>
    /// One flag per user id, so each account on the device settles its choice separately.
    /// </summary>
    private static string PostAuthKey(long userId) => $"galnovex.mobile.post_auth_choice.{userId}";
}
