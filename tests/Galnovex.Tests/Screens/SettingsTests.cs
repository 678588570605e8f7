/*
 * Drives the account, appearance, currency and settings hub screens on a fresh app per test
 * instance. Loaded resolves a view model, runs its load on the UI thread and fails on any load
 * error. Each test then sets properties and runs commands the way a user edits and taps. Results
 * are checked both on the screens and through services such as login and currency conversion. The
 * display mode, the dark theme switch and the exchange-rates URL variable are set back in Dispose,
 * at the end of the test, or in a finally block.
 */
using Galnovex.Application;
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Views;
using Galnovex.Stubs;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Account, appearance, currency and the settings hub, driven through their view models and pages on the started app.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class SettingsTests : IDisposable
{
    private readonly ScreenHost _app = new();

    public void Dispose()
    {
        // Puts the amount display mode back to full before the app is disposed, because one test
        // here switches it to abbreviated.
        AppearanceDisplayMode.Apply("full");
        _app.Dispose();
    }

    /// <summary>
    /// Generic over the view model, so each test passes its own load call; the returned instance is
    /// the one that was loaded.
    /// </summary>
    private T Loaded<T>(Func<T, Task> load) where T : MobileViewModelBase
    {
        var vm = _app.Get<T>();
        _app.Run(() => load(vm));
        Assert.Null(vm.ErrorMessage);
        return vm;
    }

    private MobileAccountViewModel Account() => Loaded<MobileAccountViewModel>(vm => vm.LoadCommand.ExecuteAsync(null));

    [Fact]
    public void Account_saves_profile_and_preferences_and_changes_the_password_only_with_the_current_one()
    {
        var vm = Account();
        // The display name and email are the ones ScreenHost registered the signed-in user with.
        Assert.Equal(("Ana Prueba", "ana@example.com"), (vm.Board.Profile.DisplayName, vm.Email));
        vm.FirstName = "Lucía";
        vm.LastName = "Gómez";
        vm.Company = "Norte SAS";
        _app.Run(() => vm.SaveProfileCommand.ExecuteAsync(null));
        Assert.Equal("Perfil guardado.", vm.FlashMessage);
        vm.Timezone = "America/Lima";
        vm.AbbreviatedAmounts = true;
        _app.Run(() => vm.SavePreferencesCommand.ExecuteAsync(null));
        // A second, freshly loaded account view model shows the values were stored: the first and
        // last name join as the display name, and AbbreviatedAmounts true comes back as the money
        // display "abbreviated".
        var again = Account();
        Assert.Equal(("Lucía Gómez", "Norte SAS", "America/Lima", "abbreviated"),
            (again.Board.Profile.DisplayName, again.Company, again.Timezone, again.Board.Preferences.MoneyDisplay));

        // A blank first name is refused, and a reload still shows the last saved first name.
        again.FirstName = " ";
        _app.Run(() => again.SaveProfileCommand.ExecuteAsync(null));
        Assert.NotNull(again.ErrorMessage);
        Assert.Equal("Lucía", Account().FirstName);

        // Sets the three password fields in one tuple assignment, runs the change, and returns the
        // resulting error, which is null on success.
        string? Change(string current, string next, string confirm)
        {
            (again.CurrentPassword, again.NewPassword, again.ConfirmPassword) = (current, next, confirm);
            _app.Run(() => again.ChangePasswordCommand.ExecuteAsync(null));
            return again.ErrorMessage;
        }

        // Checks run in order: a wrong current password, a mismatched confirmation, a 5-character
        // new password below the 8-character minimum, then a valid change.
        Assert.Equal("La contraseña actual no es correcta.", Change("equivocada", "nueva-clave-1", "nueva-clave-1"));
        Assert.Equal("La confirmación no coincide.", Change("secreta123", "nueva-clave-1", "otra-clave-1"));
        Assert.Equal("La nueva contraseña debe tener al menos 8 caracteres.", Change("secreta123", "corta", "corta"));
        Assert.Null(Change("secreta123", "nueva-clave-1", "nueva-clave-1"));
        Assert.Equal("Contraseña actualizada.", again.FlashMessage);
        // After the change, login with the old password fails and login with the new one succeeds.
        var login = _app.Get<LoginUser>();
        Assert.False(_app.Run(() => login.ExecuteAsync("ana@example.com", "secreta123", false)).ok);
        Assert.True(_app.Run(() => login.ExecuteAsync("ana@example.com", "nueva-clave-1", false)).ok);
    }

    [Fact]
    public void Abbreviated_amounts_change_homes_labels_and_the_theme_switch_applies_the_dark_theme()
    {
        // Seeds one income of 3,500,000 dated today through the engine and recalculates, so home
        // has a month income to label.
        _app.Run(async () =>
        {
            var engine = _app.Get<IFinancialEngine>();
            var source = await engine.RegisterIncomeSourceAsync(_app.UserId, new IncomeSourceWriteData("Salario", "", "#10B981", "briefcase", true));
            await engine.RegisterIncomeAsync(_app.UserId, new IncomeWriteData(3_500_000m, "Pago", DateOnly.FromDateTime(DateTime.Now), source, "COP", false));
            await engine.RecalculateAsync(_app.UserId);
        });
        var home = Loaded<MobileHomeViewModel>(vm => vm.LoadCommand.ExecuteAsync(null));
        Assert.Equal("$3.500.000 COP", home.MonthIncomeLabel);

        var appearance = Loaded<MobileAppearanceSettingsViewModel>(vm => vm.LoadCommand.ExecuteAsync(null));
        Assert.True(appearance.IsFullSelected);
        // The select command only picks the option; Save stores it, and a fresh load confirms the
        // abbreviated choice.
        appearance.SelectAbbreviatedCommand.Execute(null);
        _app.Run(() => appearance.SaveCommand.ExecuteAsync(null));
        Assert.Equal("Preferencias guardadas.", appearance.FlashMessage);
        Assert.True(Loaded<MobileAppearanceSettingsViewModel>(vm => vm.LoadCommand.ExecuteAsync(null)).IsAbbreviatedSelected);
        _app.Run(() => home.LoadCommand.ExecuteAsync(null));
        // Reloading home shows 3,500,000 abbreviated as 3,5M, with a comma as the decimal
        // separator.
        Assert.Equal("$3,5M COP", home.MonthIncomeLabel);

        // The page is built on the UI thread and the switch is found by its XAML name. Setting
        // IsToggled inside Run applies the theme as a user's toggle would.
        var page = _app.Run(() => Task.FromResult(_app.Get<MobileAppearanceSettingsPage>()));
        _app.Run(() => Task.FromResult(page.FindByName<Switch>("DarkThemeSwitch").IsToggled = true));
        Assert.Equal(AppTheme.Dark, Microsoft.Maui.Controls.Application.Current!.UserAppTheme);
        // The choice is also stored in preferences under the theme key.
        Assert.Equal("dark", Preferences.Default.Get("galnovex.mobile.theme", ""));
        // The switch is turned back off at the end of the test.
        _app.Run(() => Task.FromResult(page.FindByName<Switch>("DarkThemeSwitch").IsToggled = false));
    }

    [Fact]
    public void Currency_settings_keep_the_base_and_mode_and_a_manual_rate_converts_amounts()
    {
        var vm = Loaded<MobileCurrencySettingsViewModel>(vm => vm.LoadCommand.ExecuteAsync(null));
        // Base currency COP, manual mode and 10 fallback days are saved, and afterwards the view
        // model still shows that mode and those days.
        vm.SelectedBaseCurrency = vm.CurrencyOptions.Single(c => c.Name == "COP");
        vm.SelectedMode = vm.ModeOptions.Single(m => m.Name == "manual");
        vm.FallbackDays = "10";
        _app.Run(() => vm.SaveCommand.ExecuteAsync(null));
        Assert.Equal("Configuración de moneda guardada.", vm.FlashMessage);
        Assert.Equal(("manual", "10"), (vm.SelectedMode?.Name, vm.FallbackDays));

        vm.SelectedManualFrom = vm.ManualFromOptions.Single(c => c.Name == "USD");
        // A non-numeric rate is refused; 4000 is then accepted and listed as the single rate,
        // labelled as manual.
        vm.ManualRateText = "cero";
        _app.Run(() => vm.SaveManualRateCommand.ExecuteAsync(null));
        Assert.NotNull(vm.ErrorMessage);
        vm.ManualRateText = "4000";
        _app.Run(() => vm.SaveManualRateCommand.ExecuteAsync(null));
        Assert.Null(vm.ErrorMessage);
        var rate = Assert.Single(vm.Rates);
        Assert.Equal(("1 USD = 4000 COP", "Tasa manual"), (rate.RateDisplay, rate.SourceLabel));

        // Conversion uses the stored manual rate: 25 USD × 4000 = 100,000 COP, with manual as the
        // source.
        var converted = _app.Run(() => _app.Get<ICurrencyService>().ConvertAsync(_app.UserId, 25m, "USD", "COP"));
        Assert.Equal((100_000m, "manual"), (converted?.Amount, converted?.Source));
    }

    [Fact]
    public void Refreshing_rates_reads_the_providers_rates_once_the_base_currency_is_set()
    {
        // The local provider quotes rates against USD: EUR 0.8 and COP 4000, so EUR to COP is 4000
        // / 0.8 = 5000.
        using var provider = new ExchangeRateServer(new Dictionary<string, decimal> { ["USD"] = 1m, ["EUR"] = 0.8m, ["COP"] = 4000m });
        // The previous URL is kept so the finally block restores it even when an assert fails.
        var saved = Environment.GetEnvironmentVariable("GALNOVEX365_EXCHANGE_RATES_URL");
        Environment.SetEnvironmentVariable("GALNOVEX365_EXCHANGE_RATES_URL", provider.Start());
        try
        {
            var vm = Loaded<MobileCurrencySettingsViewModel>(vm => vm.LoadCommand.ExecuteAsync(null));
            // Refreshing before any currency settings are saved fails with a prompt to set the
            // base currency first.
            _app.Run(() => vm.RefreshRatesCommand.ExecuteAsync(null));
            Assert.StartsWith("Configura primero la moneda base", vm.ErrorMessage);

            // Saving the loaded settings unchanged is enough for the refresh to run. Two rates
            // come back, EUR and USD against COP, both from the external provider, and the
            // last-success text moves off its no-updates value.
            _app.Run(() => vm.SaveCommand.ExecuteAsync(null));
            _app.Run(() => vm.RefreshRatesCommand.ExecuteAsync(null));
            Assert.Equal("2 tasas actualizadas.", vm.FlashMessage);
            // Order sorts the rate texts, so the check does not depend on the order the rates are
            // listed in.
            Assert.Equal(["1 EUR = 5000 COP", "1 USD = 4000 COP"], vm.Rates.Select(r => r.RateDisplay).Order());
            Assert.All(vm.Rates, r => Assert.Equal("Proveedor externo", r.SourceLabel));
            Assert.NotEqual("Sin actualizaciones aún", vm.LastSuccessHuman);
        }
        finally
        {
            Environment.SetEnvironmentVariable("GALNOVEX365_EXCHANGE_RATES_URL", saved);
        }
    }

    [Fact]
    public void Settings_page_lists_the_settings_screens_and_each_entry_opens_a_mobile_route()
    {
        var page = _app.Run(() => Task.FromResult(_app.Get<MobileSettingsPage>()));
        // Walks from the page's ScrollView into its layout and collects each button's
        // CommandParameter as a route; the casts throw if the page is laid out differently.
        var routes = ((Layout)((ScrollView)page.Content).Content).Children.OfType<Button>().Select(b => (string)b.CommandParameter).ToList();
        Assert.Contains("account", routes);
        Assert.Contains("currency-settings", routes);
        Assert.Contains("appearance-settings", routes);
        // Every listed route must map to a non-null route through MapDesktopRoute.
        Assert.All(routes, r => Assert.NotNull(MobileRoutes.MapDesktopRoute(r)));
    }
}
