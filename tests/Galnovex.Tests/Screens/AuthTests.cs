/*
 * Drives the authentication and first-run pages through their printed text, as a user would tap
 * and type. Until polls the screen, printed on the UI thread, until a text shows up. Act finds the
 * numbered line containing a text, executes the verb against that line's number, then waits for
 * the UI to go idle. Each test starts its own ScreenHost, either signed out or with one registered
 * user. The tests stay in AppStartCollection because the app's services and user are shared across
 * the process.
 */
using System.Text.RegularExpressions;
using Galnovex.Application.Abstractions;
using Galnovex.Application.Licensing;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Stubs;
using Galnovex.Sync.Recovery;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Auth and first run, driven on the shown pages as a user taps and types them.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class AuthTests
{
    [Fact]
    public void New_user_registers_starts_fresh_finishes_onboarding_and_logs_out_and_in_again()
    {
        // Signed out, with no user registered, so registration starts from the welcome page.
        using var s = new ScreenHost(signedIn: false);
        Act(s, "tap", "Crear cuenta");
        Act(s, "type", "\"Nombre\"", "Eva Nueva");
        Act(s, "type", "\"Correo electrónico\"", "eva@example.com");
        Act(s, "type", "\"Contraseña (mín. 6)\"", "secreta1");
        Act(s, "type", "\"Confirmar contraseña\"", "secreta1");
        Act(s, "tap", "button: Crear cuenta");
        // After registering, licence activation is shown first. Starting the trial then leads to
        // the choice between a fresh start and other options.
        Until(s, "== MobileLicenseActivationPage");
        Act(s, "tap", "Empezar prueba gratuita");
        Until(s, "== MobilePostAuthChoicePage");
        Act(s, "tap", "Empezar desde cero");
        // Answers the open dialog with its first option.
        Act(s, "answer", "", "1");
        Act(s, "tap", "Comenzar");
        Act(s, "tap", "Siguiente");
        // Onboarding has 12 steps.
        Until(s, "Paso 3 de 12");
        Act(s, "tap", "Siguiente");
        // Each step from 4 to 11 is skipped, but only after its heading shows, so a tap never
        // lands on the page that is still leaving.
        for (var step = 4; step <= 11; step++)
        {
            Until(s, $"Paso {step} de 12");
            Act(s, "tap", "Omitir paso");
        }

        Until(s, "Perfil: Eva Nueva");
        Act(s, "tap", "Finalizar e ir al Dashboard");
        Until(s, "== MobileMainPage");
        Act(s, "tap", "tap: 👤");
        Act(s, "tap", "Cerrar sesión");
        // Logging out asks for confirmation, and the first option accepts.
        Act(s, "answer", "", "1");
        Until(s, "== MobileWelcomePage");
        // The session forgets the user as soon as the welcome page is back.
        Assert.Null(s.Get<IAuthSession>().UserId);

        LogIn(s, "eva@example.com", "secreta1");
        Until(s, "== MobileMainPage");
        // Logging back in restores a positive user id for the account created above.
        Assert.True(s.Get<IAuthSession>().UserId > 0);
    }

    [Fact]
    public void Wrong_password_taken_email_empty_fields_and_a_device_link_code_are_refused()
    {
        // The default host already registered a user, so the later registration with that email
        // hits the taken-email check.
        using var s = new ScreenHost();
        LogIn(s, "ana@example.com", "otra-clave");
        Until(s, "label: Credenciales inválidas.");
        // An empty password still yields the same credentials message, not a separate empty-field
        // one.
        Act(s, "type", "\"Contraseña\"", "");
        Act(s, "tap", "button: Iniciar sesión");
        Until(s, "label: Credenciales inválidas.");

        // The "button: " prefix matches the button line rather than a label with the same words.
        Act(s, "tap", "button: Crear cuenta");
        Until(s, "== MobileRegisterPage");
        // With every field empty, the name check is the one reported.
        Act(s, "tap", "button: Crear cuenta");
        Until(s, "label: El nombre es obligatorio (máx. 120).");
        Act(s, "type", "\"Nombre\"", "Ana Otra");
        // Different case and a trailing space still count as the taken address.
        Act(s, "type", "\"Correo electrónico\"", "ANA@example.com ");
        Act(s, "type", "\"Contraseña (mín. 6)\"", "secreta1");
        Act(s, "type", "\"Confirmar contraseña\"", "secreta2");
        Act(s, "tap", "button: Crear cuenta");
        // A password mismatch is reported before the email is checked against existing accounts.
        Until(s, "label: Las contraseñas no coinciden.");
        Act(s, "type", "\"Confirmar contraseña\"", "secreta1");
        Act(s, "tap", "button: Crear cuenta");
        Until(s, "label: Este email ya está registrado. Usa Iniciar sesión.");

        // Device link: the token format and key are not in the sources, so every code is refused.
        Act(s, "tap", "Ir al inicio");
        Act(s, "tap", "Vincular con Desktop");
        // "editor" matches the multi-line entry where the link code is pasted.
        Act(s, "type", "editor", "GALNOVEX365-LINK:abc");
        Act(s, "tap", "Confirmar e iniciar sesión");
        Act(s, "answer", "", "1");
        Until(s, "label: Este dispositivo no puede verificar el código de vinculación.");
    }

    [Fact]
    public void Forgot_password_resets_it_with_the_recovery_key()
    {
        using var s = new ScreenHost();
        // Makes a new recovery key for the signed-in user and keeps its formatted text for the
        // reset form.
        var key = s.Run(() => s.Get<RecoveryKeyService>().RegenerateAsync(s.UserId)).Formatted;
        // Ownership cannot be proven with an arbitrary phrase; the call throws.
        Assert.Throws<InvalidOperationException>(() => s.Run(() => s.Get<IRecoveryKeyOwnershipProof>().ProveAsync(s.UserId, "una frase cualquiera")));
        Act(s, "tap", "Iniciar sesión");
        Act(s, "tap", "¿Olvidaste tu contraseña?");
        Act(s, "type", "\"Correo electrónico\"", "ana@example.com");
        // The key field is matched by its placeholder prefix. The first attempt uses a key other
        // than the generated one.
        Act(s, "type", "\"FNTY-", "FNTY-0000-0000-0000-0000");
        Act(s, "type", "\"Nueva contraseña\"", "corta");
        Act(s, "type", "\"Confirmar contraseña\"", "corta");
        Act(s, "tap", "Guardar nueva contraseña");
        // Reset asks for at least 8 characters, unlike the 6 at registration, and checks length
        // before the key: "corta" has 5.
        Until(s, "label: La nueva contraseña debe tener al menos 8 caracteres.");
        Act(s, "type", "\"Nueva contraseña\"", "nuevaclave1");
        Act(s, "type", "\"Confirmar contraseña\"", "nuevaclave1");
        Act(s, "tap", "Guardar nueva contraseña");
        // With a valid length, the wrong key is now the reported error.
        Until(s, "label: La Clave de Recuperación no coincide.");
        Act(s, "type", "\"FNTY-", key);
        Act(s, "tap", "Guardar nueva contraseña");
        Until(s, "label: Contraseña actualizada.");

        Act(s, "tap", "← Volver");
        LogIn(s, "ana@example.com", "nuevaclave1");
        // The new password logs in, and the user lands on the post-authentication choice.
        Until(s, "== MobilePostAuthChoicePage");
    }

    [Fact]
    public void Licensing_stand_in_refuses_trial_and_licence_and_an_expired_trial_leads_to_continuation()
    {
        using var server = new LicensingServer();
        // The previous value is saved so the finally block can restore it for other tests in the
        // process.
        var saved = Environment.GetEnvironmentVariable("GALNOVEX365_LICENSING_URL");
        // Points the app at the local licensing server started here.
        Environment.SetEnvironmentVariable("GALNOVEX365_LICENSING_URL", server.Start());
        try
        {
            using var s = new ScreenHost();
            // Opens the product-access page directly, on the UI thread.
            s.Run(() => { s.Get<MobileSessionHost>().ShowProductAccess(); return Task.CompletedTask; });
            Act(s, "type", "\"Nombre completo\"", "Ana Prueba");
            Act(s, "tap", "Empezar prueba gratuita");
            Until(s, "label: Este servidor no concede periodos de prueba.");
            Act(s, "tap", "¿Ya tienes licencia?");
            Act(s, "type", "\"GALNOVEX-XXXX-XXXX-XXXX\"", "GALNOVEX-AB12-CD34-EF56");
            Act(s, "tap", "Activar Galnedor365");
            Until(s, "label: La licencia no existe.");
            // After both refusals, product access is still not allowed.
            Assert.False(s.Run(() => s.Get<EnsureProductAccess>().ExecuteAsync()).Allowed);

            var now = DateTimeOffset.UtcNow;
            // Stores a 5-day trial that started 9 days ago and so ended 4 days ago.
            s.Get<ITrialSessionStore>().Save(LocalTrialSession.Refresh(new TrialSessionState
            {
                Email = "ana@example.com", FullName = "Ana Prueba", TrialStartedAt = now.AddDays(-9), TrialEndsAt = now.AddDays(-4), TrialDurationDays = 5,
            }));
            Act(s, "tap", "Ir al inicio");
            LogIn(s, "ana@example.com", "secreta123");
            // An expired trial at login leads to the continuation page.
            Until(s, "== MobileTrialContinuationPage");
            Until(s, "button: Ya tengo licencia");
            Assert.Equal(ProductAccessMode.TrialExpired, s.Run(() => s.Get<EnsureProductAccess>().ExecuteAsync()).Mode);
            // The completion event reaches the server asynchronously, so this polls up to 50 × 100
            // ms = 5 s before asserting.
            for (var i = 0; i < 50 && !server.Events.Contains("ana@example.com|trial_completed"); i++) Thread.Sleep(100);
            Assert.Contains("ana@example.com|trial_completed", server.Events);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GALNOVEX365_LICENSING_URL", saved);
        }
    }

    [Fact]
    public void Onboarding_distribution_must_add_up_to_100_percent()
    {
        using var s = new ScreenHost();
        var vm = s.Get<MobileOnboardingWizardViewModel>();
        // Seeds funds and jumps straight to step 6, the distribution step, without the earlier
        // pages.
        s.Run(async () => { await vm.InitializeAsync(); await vm.SeedFundsAsync(); await vm.GoToAsync(6); });
        var funds = vm.Board.Funds;
        Assert.NotEmpty(funds);

        // Giving every fund 1% does not make exactly 100%, so an error is expected and the step
        // stays at 6.
        s.Run(() => vm.SaveDistributionAndNextAsync(funds.ToDictionary(f => f.Id, _ => 1m)));
        Assert.StartsWith("La distribución debe sumar exactamente 100%", vm.ErrorMessage);
        Assert.Equal(6, vm.Board.Step);

        // Putting 100% on the first fund and 0% on the rest passes, and the wizard moves to step
        // 7.
        s.Run(() => vm.SaveDistributionAndNextAsync(funds.ToDictionary(f => f.Id, f => f == funds[0] ? 100m : 0m)));
        Assert.Null(vm.ErrorMessage);
        Assert.Equal(7, vm.Board.Step);
        Assert.Equal(100m, vm.Board.DistributionTotal);
    }

    private static void LogIn(ScreenHost s, string email, string password)
    {
        // Until with "== " returns whatever page header is shown. If it is not the login page, the
        // login entry is tapped first.
        if (!Until(s, "== ").StartsWith("== MobileLoginPage"))
            Act(s, "tap", "Iniciar sesión");
        Act(s, "type", "\"Correo electrónico\"", email);
        Act(s, "type", "\"Contraseña\"", password);
        Act(s, "tap", "button: Iniciar sesión");
    }

    /// <summary>Waits (up to 15 s) until the printed screen shows <paramref name="text"/>, and returns it.</summary>
    private static string Until(ScreenHost s, string text)
    {
        var screen = "";
        for (var i = 0; i < 150; i++)
        {
            // While a dialog is open, the screen reads "-- dialog", so text on the page behind it
            // is never matched.
            screen = s.App.Ui.Invoke(() => s.App.Dialogs.IsOpen ? "-- dialog" : s.App.Screen.Print());
            if (screen.Contains(text)) return screen;
            Thread.Sleep(100);
        }

        // 150 polls × 100 ms give the 15 s limit.
        Assert.Fail($"'{text}' not shown:\n{screen}");
        return screen;
    }

    /// <summary>Taps, types into or answers the item whose line shows <paramref name="item"/>.</summary>
    private static void Act(ScreenHost s, string verb, string item, string arg = "")
    {
        if (verb == "answer")
        {
            // An answer needs an open dialog, so this waits up to 15 s for one before sending
            // "answer" with the option.
            for (var i = 0; i < 150 && !s.App.Dialogs.IsOpen; i++) Thread.Sleep(100);
            Assert.Null(s.App.Ui.Invoke(() => s.App.Screen.Execute("answer " + arg)));
        }
        else
        {
            Until(s, item);
            var error = s.App.Ui.Invoke(() =>
            {
                // Takes the number of the first line whose "N. " prefix is followed by the item on
                // the same line. For example, "3. button: Crear cuenta" gives "tap 3 ".
                var n = Regex.Match(s.App.Screen.Print(), $@"^\s*(\d+)\. [^\n]*{Regex.Escape(item)}", RegexOptions.Multiline).Groups[1].Value;
                return s.App.Screen.Execute($"{verb} {n} {arg}");
            });
            // Execute returns null on success and an error text otherwise.
            Assert.Null(error);
        }

        // Waits for the UI to settle so the next step sees the result of this one.
        s.Idle();
    }
}
