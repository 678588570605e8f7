/*
 * Turns a desktop-style route string, with an optional item id, into a mobile destination. That
 * destination is an account page, an edit, duplicate or pay form, a main tab, a "coming soon"
 * alert, or a Shell route with query parameters. GoToDesktopRouteAsync tests its cases in a fixed
 * order and returns after the first match, so earlier checks take priority over later ones. The
 * form helpers build Shell query strings and add an id only when it is positive. Tab switches
 * first store pending values in MobileTabNavigation, then bring the root shell forward through
 * "//main", and only then request the switch.
 */
using System.Globalization;
using Galnovex.Mobile;
using Galnovex.Mobile.Shared.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Galnovex.Mobile.Navigation;

/// <summary>Decide: pestaña, ruta registrada o placeholder.</summary>
public static class MobileNavigator
{
    /// <summary>
    /// Account prefixes and id-carrying prefixes are matched first, then the registry module for
    /// the route decides. desktopRoute must not be null, because Equals and StartsWith are called
    /// on it directly. itemId is read only by a few module routes further down; every other branch
    /// ignores it.
    /// </summary>
    public static async Task GoToDesktopRouteAsync(string desktopRoute, long? itemId = null)
    {
        // Rutas de cuenta que no son hojas del menú
        if (desktopRoute.Equals("account", StringComparison.OrdinalIgnoreCase)
            || desktopRoute.StartsWith("account:", StringComparison.OrdinalIgnoreCase))
        {
            // A bare "account" opens the profile tab. For "account:x", only the text after the
            // colon goes through NormalizeTab, so the tab name in the query comes from that view
            // model's rules.
            var tab = "profile";
            if (desktopRoute.StartsWith("account:", StringComparison.OrdinalIgnoreCase))
                tab = MobileAccountViewModel.NormalizeTab(desktopRoute["account:".Length..]);
            await Shell.Current.GoToAsync("mobile-account?tab=" + Uri.EscapeDataString(tab)).ConfigureAwait(false);
            return;
        }

        // If the suffix does not parse as a long, for example "incomes-edit:abc", this branch is
        // skipped and the route falls through to the registry lookup. "incomes-edit:0" does parse,
        // but GoToIncomeFormAsync ignores non-positive ids and opens an empty form.
        if (desktopRoute.StartsWith("incomes-edit:", StringComparison.OrdinalIgnoreCase)
            && long.TryParse(desktopRoute["incomes-edit:".Length..], out var editIncomeId))
        {
            await GoToIncomeFormAsync(incomeId: editIncomeId).ConfigureAwait(false);
            return;
        }

        // Duplicating passes the source id as duplicateFrom, so the form opens prefilled but is
        // not an edit of that record.
        if (desktopRoute.StartsWith("incomes-duplicate:", StringComparison.OrdinalIgnoreCase)
            && long.TryParse(desktopRoute["incomes-duplicate:".Length..], out var duplicateIncomeId))
        {
            await GoToIncomeFormAsync(duplicateFromId: duplicateIncomeId).ConfigureAwait(false);
            return;
        }

        if (desktopRoute.StartsWith("expenses-edit:", StringComparison.OrdinalIgnoreCase)
            && long.TryParse(desktopRoute["expenses-edit:".Length..], out var editExpenseId))
        {
            await GoToExpenseFormAsync(editExpenseId).ConfigureAwait(false);
            return;
        }

        if (desktopRoute.StartsWith("debts-edit:", StringComparison.OrdinalIgnoreCase)
            && long.TryParse(desktopRoute["debts-edit:".Length..], out var editDebtId))
        {
            await GoToDebtFormAsync(editDebtId).ConfigureAwait(false);
            return;
        }

        // GoToDebtPaymentAsync has no positivity check, so "debts-pay:0" navigates with debtId=0.
        if (desktopRoute.StartsWith("debts-pay:", StringComparison.OrdinalIgnoreCase)
            && long.TryParse(desktopRoute["debts-pay:".Length..], out var payDebtId))
        {
            await GoToDebtPaymentAsync(payDebtId).ConfigureAwait(false);
            return;
        }

        // module is null when the route is not registered; mobileRoute is then null too, and only
        // the tab checks below and the placeholder alert can handle it.
        var module = MobileModuleRegistry.FindByDesktopRoute(desktopRoute);
        var mobileRoute = module?.MobileRoute;

        // Incomes and expenses must be tested before the generic movements case, otherwise their
        // filter would be replaced by "all". All three cases share tab index 1.
        if (string.Equals(desktopRoute, "incomes", StringComparison.OrdinalIgnoreCase)
            || (string.Equals(mobileRoute, "__tab:movements", StringComparison.OrdinalIgnoreCase)
                && string.Equals(desktopRoute, "incomes", StringComparison.OrdinalIgnoreCase)))
        {
            await SwitchToTabAsync(1, "income").ConfigureAwait(false);
            return;
        }

        if (string.Equals(desktopRoute, "expenses", StringComparison.OrdinalIgnoreCase))
        {
            await SwitchToTabAsync(1, "expense").ConfigureAwait(false);
            return;
        }

        // Any module mapped to the movements tab, or the literal "movements", opens tab 1
        // unfiltered.
        if (string.Equals(mobileRoute, "__tab:movements", StringComparison.OrdinalIgnoreCase)
            || string.Equals(desktopRoute, "movements", StringComparison.OrdinalIgnoreCase))
        {
            await SwitchToTabAsync(1, "all").ConfigureAwait(false);
            return;
        }

        // No filter is passed here, so a movements filter left pending from an earlier call stays
        // as it is.
        if (string.Equals(mobileRoute, "__tab:funds", StringComparison.OrdinalIgnoreCase)
            || string.Equals(desktopRoute, "funds", StringComparison.OrdinalIgnoreCase)
            || string.Equals(desktopRoute, "capital-funds", StringComparison.OrdinalIgnoreCase))
        {
            await SwitchToTabAsync(3).ConfigureAwait(false);
            return;
        }

        if (string.Equals(mobileRoute, "__tab:home", StringComparison.OrdinalIgnoreCase)
            || string.Equals(desktopRoute, "dashboard", StringComparison.OrdinalIgnoreCase))
        {
            await SwitchToTabAsync(0).ConfigureAwait(false);
            return;
        }

        // The tab cases above run before this availability check, so a tab route opens even when
        // its module is not marked Available. An unknown route shows the generic title "Sección"
        // with the Infrastructure phase. The phase is printed as its integer value, so a phase
        // whose value is 2 reads "Fase 2".
        if (module is null || module.Availability != MobileModuleRegistry.Availability.Available || mobileRoute is null)
        {
            var title = module?.Title ?? "Sección";
            var phase = module?.Phase ?? MobileModuleRegistry.Phase.Infrastructure;
            await Shell.Current.DisplayAlert(
                "Próximamente",
                $"{title} estará disponible en la Fase {(int)phase} de la versión móvil.",
                "Entendido").ConfigureAwait(false);
            return;
        }

        // One board page serves several modules, told apart by the desktop route passed as key.
        if (mobileRoute == "mobile-module-board")
        {
            await Shell.Current.GoToAsync($"mobile-module-board?key={Uri.EscapeDataString(desktopRoute)}")
                .ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-financial-purposes")
        {
            await Shell.Current.GoToAsync("mobile-financial-purposes").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-financial-origins")
        {
            await Shell.Current.GoToAsync("mobile-financial-origins").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-payment-methods")
        {
            await Shell.Current.GoToAsync("mobile-payment-methods").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-asset-types")
        {
            await Shell.Current.GoToAsync("mobile-asset-types").ConfigureAwait(false);
            return;
        }

        // Like the module board, the categories page receives the desktop route as its key so it
        // knows which category set to show.
        if (mobileRoute == "mobile-categories")
        {
            await Shell.Current.GoToAsync(
                    $"mobile-categories?key={Uri.EscapeDataString(desktopRoute)}")
                .ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-suppliers")
        {
            await Shell.Current.GoToAsync("mobile-suppliers").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-executive-reports")
        {
            await Shell.Current.GoToAsync("mobile-executive-reports").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-diagnosis")
        {
            await Shell.Current.GoToAsync("mobile-diagnosis").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-ceo-advisor")
        {
            await Shell.Current.GoToAsync("mobile-ceo-advisor").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-settings")
        {
            await Shell.Current.GoToAsync("mobile-settings").ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-money-vaults")
        {
            await Shell.Current.GoToAsync("mobile-money-vaults").ConfigureAwait(false);
            return;
        }

        // Without an itemId this branch is skipped, and the final fallback opens
        // "mobile-goal-contribution" with no goalId.
        if (mobileRoute == "mobile-goal-contribution" && itemId is { } contribGoalId)
        {
            await GoToGoalContributionAsync(contribGoalId).ConfigureAwait(false);
            return;
        }

        // With an id, the assign form opens for that utility. Without one, the funds tab opens
        // with its "pending" section requested. PendingFundsSection is set before the switch so
        // the tab can read it when it appears.
        if (mobileRoute == "mobile-assign-capital")
        {
            if (itemId is { } assignUtilityId)
                await GoToAssignCapitalAsync(assignUtilityId).ConfigureAwait(false);
            else
            {
                MobileTabNavigation.PendingFundsSection = "pending";
                await SwitchToTabAsync(3).ConfigureAwait(false);
            }

            return;
        }

        // Fund and vault forms take this path only with an id; without one they reach the plain
        // route at the end and open as new.
        if (mobileRoute == "mobile-fund-form" && itemId is { } fundEditId)
        {
            await GoToFundFormAsync(fundEditId).ConfigureAwait(false);
            return;
        }

        // A null or non-positive itemId is passed through, and GoToGoalFormAsync then opens an
        // empty form.
        if (mobileRoute == "mobile-goal-form")
        {
            await GoToGoalFormAsync(itemId).ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-vault-form" && itemId is { } vaultEditId)
        {
            await GoToVaultFormAsync(vaultEditId).ConfigureAwait(false);
            return;
        }

        if (mobileRoute == "mobile-journal")
        {
            // Only the "decisions" desktop route selects that section; any other route mapped to
            // the journal opens the "all" section.
            var sectionKey = string.Equals(desktopRoute, "decisions", StringComparison.OrdinalIgnoreCase)
                ? "decisions"
                : "all";
            await Shell.Current.GoToAsync($"mobile-journal?section={Uri.EscapeDataString(sectionKey)}")
                .ConfigureAwait(false);
            return;
        }

        // mobileRoute is non-null here because the availability check already returned when it was
        // null.
        await Shell.Current.GoToAsync(mobileRoute).ConfigureAwait(false);
    }

    /// <summary>
    /// When both ids are positive, incomeId wins and the form opens in edit mode. Zero or negative
    /// ids count as absent, so (0, 7) opens a duplicate of 7.
    /// </summary>
    public static async Task GoToIncomeFormAsync(long? incomeId = null, long? duplicateFromId = null)
    {
        if (incomeId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-income-form?incomeId={incomeId.Value}")
                .ConfigureAwait(false);
            return;
        }

        if (duplicateFromId is > 0)
        {
            await Shell.Current.GoToAsync(
                    $"mobile-income-form?duplicateFrom={duplicateFromId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-income-form").ConfigureAwait(false);
    }

    /// <summary>
    /// Expense, debt, fund, vault, habit, project and asset forms follow the same rule: a positive
    /// id adds an id query, anything else opens a blank form.
    /// </summary>
    public static async Task GoToExpenseFormAsync(long? expenseId = null)
    {
        if (expenseId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-expense-form?expenseId={expenseId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-expense-form").ConfigureAwait(false);
    }

    public static async Task GoToDebtFormAsync(long? debtId = null)
    {
        if (debtId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-debt-form?debtId={debtId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-debt-form").ConfigureAwait(false);
    }

    public static async Task GoToFundFormAsync(long? fundId = null)
    {
        if (fundId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-fund-form?fundId={fundId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-fund-form").ConfigureAwait(false);
    }

    public static async Task GoToVaultFormAsync(long? vaultId = null)
    {
        if (vaultId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-vault-form?vaultId={vaultId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-vault-form").ConfigureAwait(false);
    }

    /// <summary>
    /// The utility id is put into the query without any range check, unlike the optional ids of the
    /// form helpers.
    /// </summary>
    public static async Task GoToAssignCapitalAsync(long utilityId)
    {
        await Shell.Current.GoToAsync($"mobile-assign-capital?utilityId={utilityId}")
            .ConfigureAwait(false);
    }

    public static async Task GoToGoalContributionAsync(long goalId)
    {
        await Shell.Current.GoToAsync($"mobile-goal-contribution?goalId={goalId}")
            .ConfigureAwait(false);
    }

    public static async Task GoToDebtPaymentAsync(long debtId)
    {
        await Shell.Current.GoToAsync($"mobile-debt-payment?debtId={debtId}")
            .ConfigureAwait(false);
    }

    public static async Task GoToVoiceQuickEntryAsync()
    {
        await Shell.Current.GoToAsync("mobile-voice-quick-entry").ConfigureAwait(false);
    }

    public static async Task GoToHabitFormAsync(long? habitId = null)
    {
        if (habitId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-habit-form?habitId={habitId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-habit-form").ConfigureAwait(false);
    }

    /// <summary>
    /// Query parts are collected and joined with "&amp;". For example, entryId 5 with section
    /// "decisions" gives "mobile-journal-form?entryId=5&amp;section=decisions".
    /// </summary>
    public static async Task GoToJournalFormAsync(long? entryId = null, string? entryDateIso = null, string? sectionKey = null)
    {
        var parts = new List<string>();
        if (entryId is > 0)
        {
            parts.Add($"entryId={entryId.Value}");
        }

        if (!string.IsNullOrWhiteSpace(entryDateIso))
        {
            // The date text is escaped so characters such as ":" or "+" do not break the query
            // string.
            parts.Add("entryDate=" + Uri.EscapeDataString(entryDateIso!));
        }

        // The "all", "favorites" and "tag:" keys are dropped, so only other section keys reach the
        // form as its section.
        if (!string.IsNullOrWhiteSpace(sectionKey)
            && !sectionKey!.Equals("all", StringComparison.OrdinalIgnoreCase)
            && !sectionKey.Equals("favorites", StringComparison.OrdinalIgnoreCase)
            && !sectionKey.StartsWith("tag:", StringComparison.OrdinalIgnoreCase))
        {
            parts.Add("section=" + Uri.EscapeDataString(sectionKey));
        }

        // With no parts the bare route is used, which avoids a trailing "?".
        if (parts.Count == 0)
        {
            await Shell.Current.GoToAsync("mobile-journal-form").ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync(
            $"mobile-journal-form?{string.Join("&", parts)}").ConfigureAwait(false);
    }

    public static async Task GoToProjectFormAsync(long? projectId = null)
    {
        if (projectId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-project-form?projectId={projectId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-project-form").ConfigureAwait(false);
    }

    public static async Task GoToProjectWorkspaceAsync(long projectId)
    {
        await Shell.Current.GoToAsync(
                $"mobile-project-workspace?projectId={projectId}")
            .ConfigureAwait(false);
    }

    /// <summary>
    /// The page is taken from the service container, given its id text, and pushed onto the shell's
    /// navigation stack, so the route with a query is used only when no navigation is available.
    /// Invariant culture keeps the id free of group separators: 1234 becomes "1234" on any device
    /// locale. An empty GoalIdText marks a new goal.
    /// </summary>
    public static async Task GoToGoalFormAsync(long? goalId = null)
    {
        var services = MauiProgram.Services;
        var page = services.GetRequiredService<MobileGoalFormPage>();
        page.GoalIdText = goalId is > 0
            ? goalId.Value.ToString(CultureInfo.InvariantCulture)
            : "";

        var nav = Shell.Current?.Navigation;
        if (nav is not null)
        {
            await nav.PushAsync(page).ConfigureAwait(false);
            return;
        }

        if (goalId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-goal-form?goalId={goalId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-goal-form").ConfigureAwait(false);
    }

    public static async Task GoToAssetFormAsync(long? assetId = null)
    {
        if (assetId is > 0)
        {
            await Shell.Current.GoToAsync($"mobile-asset-form?assetId={assetId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync("mobile-asset-form").ConfigureAwait(false);
    }

    public static async Task GoToSetupCatalogFormAsync(string catalogKey, long? itemId = null)
    {
        // The key is escaped as data, so "payment methods" becomes "payment%20methods" and cannot
        // add extra query pairs. The id is appended only when it is positive.
        var keyEscaped = Uri.EscapeDataString(catalogKey ?? "");
        if (itemId is > 0)
        {
            await Shell.Current.GoToAsync(
                    $"mobile-setup-catalog-form?key={keyEscaped}&id={itemId.Value}")
                .ConfigureAwait(false);
            return;
        }

        await Shell.Current.GoToAsync($"mobile-setup-catalog-form?key={keyEscaped}")
            .ConfigureAwait(false);
    }

    /// <summary>
    /// Pending values are written before the shell is brought forward so the tab page can read them
    /// when it appears. RequestSwitch comes last. A null filter keeps whatever filter is already
    /// pending.
    /// </summary>
    public static async Task SwitchToTabAsync(int tabIndex, string? movementsFilter = null)
    {
        if (movementsFilter is not null)
            MobileTabNavigation.PendingMovementsFilter = movementsFilter;

        MobileTabNavigation.PendingTabIndex = tabIndex;
        await EnsureMainShellVisibleAsync().ConfigureAwait(false);
        MobileTabNavigation.RequestSwitch(tabIndex);
    }

    /// <summary>Saca el flujo modal y deja la navegación raíz (tab bar) lista antes de RequestSwitch.</summary>
    private static async Task EnsureMainShellVisibleAsync()
    {
        var shell = Shell.Current;
        // Without a current shell this returns quietly, and SwitchToTabAsync still records the
        // pending index and calls RequestSwitch.
        if (shell is null)
            return;

        try
        {
            // The absolute "//main" route resets navigation to the root that holds the tab bar,
            // closing any pushed or modal flow.
            await shell.GoToAsync("//main").ConfigureAwait(false);
        }
        catch
        {
            try
            {
                // If the route jump throws, pages are popped without animation until only the root
                // is left. Errors while popping are swallowed so the tab switch request still
                // runs.
                while (shell.Navigation.NavigationStack.Count > 1)
                    await shell.Navigation.PopAsync(animated: false).ConfigureAwait(false);
            }
            catch
            {
            }
        }
    }
}
