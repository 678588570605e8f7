/*
 * Runs a twelve-step onboarding wizard whose state lives in a view model taken from the app's
 * service container. The page turns taps into view-model calls and draws whatever the view model
 * reports. When the view model raises BoardChanged, Render runs on the main thread. It rebuilds
 * the header labels, sets which footer buttons show, and builds the controls for the current step
 * from the board. The step-3 profile controls are fields, so they are re-hosted on each visit,
 * while other steps get new controls on every render. When the view model raises Finished, the
 * session host switches to the main app.
 */
using System.Globalization;
using Galnovex.Application.Localization;
using Galnovex.Application.UseCases;
using Galnovex.Mobile.Navigation;
using Galnovex.Mobile.Shared.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Galnovex.Mobile.Views.Auth;

public sealed class MobileOnboardingWizardPage : ContentPage
{
    /// <summary>
    /// Source of all wizard state; the page reads Board, the labels and the flags from it and sends
    /// every action back to it.
    /// </summary>
    private readonly MobileOnboardingWizardViewModel _vm;
    private readonly Label _progress;
    private readonly Label _title;
    private readonly Label _lead;
    private readonly Label _why;
    private readonly Label _error;
    /// <summary>
    /// Holds only the current step's controls; Render clears it and refills it on each board
    /// change.
    /// </summary>
    private readonly VerticalStackLayout _stepHost;
    /// <summary>
    /// Built once in the constructor from the profile entries and the two pickers, then re-hosted
    /// on every visit to step 3 instead of being rebuilt.
    /// </summary>
    private readonly VerticalStackLayout _step3Panel;
    private readonly Button _backBtn;
    private readonly Button _skipBtn;
    private readonly Button _skipAllBtn;
    private readonly Button _nextBtn;
    private readonly Button _finishBtn;
    /// <summary>
    /// Holds back, skip, skip-all, next and finish; Render shows or hides the whole footer and each
    /// button on its own.
    /// </summary>
    private readonly VerticalStackLayout _footer;
    private readonly ProgressBar _bar;

    /// <summary>
    /// The profile controls are fields because two paths outside step 3 read them: skip-all and the
    /// step-3 branch of OnNext.
    /// </summary>
    private readonly Entry _profileName;
    private readonly Entry _profileEmail;
    private readonly Entry _profileCompany;
    private readonly Picker _countryPicker;
    private readonly Picker _currencyPicker;

    /// <summary>
    /// Maps fund id to its percentage entry on step 6; OnNext reads it to build the distribution it
    /// saves, and Render clears it so entries from an earlier render are never collected.
    /// </summary>
    private readonly Dictionary<long, Entry> _distEntries = new();

    public MobileOnboardingWizardPage()
    {
        _progress = new Label { FontSize = 12, TextColor = MobileAuthVisual.Muted };
        _title = new Label { FontSize = 20, FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink };
        _lead = new Label { FontSize = 14, TextColor = MobileAuthVisual.Muted, LineBreakMode = LineBreakMode.WordWrap };
        _why = new Label { FontSize = 13, TextColor = Color.FromArgb("#B45309"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
        _error = new Label { TextColor = Color.FromArgb("#EF4444"), IsVisible = false, LineBreakMode = LineBreakMode.WordWrap };
        _stepHost = new VerticalStackLayout { Spacing = 12 };
        _footer = new VerticalStackLayout { Spacing = 8, IsVisible = false };
        _bar = new ProgressBar { ProgressColor = MobileAuthVisual.Teal };

        _profileName = new Entry { Placeholder = "Nombre completo" };
        _profileEmail = new Entry { Placeholder = "Correo", Keyboard = Keyboard.Email };
        _profileCompany = new Entry { Placeholder = "Empresa (opcional)" };
        _countryPicker = new Picker();
        _currencyPicker = new Picker();

        Title = GalnovexLocale.T("onboarding.pageTitle", "Guía de inicio");
        BackgroundColor = MobileAuthVisual.PageBg;
        NavigationPage.SetHasNavigationBar(this, false);

        // Resolved from the static container, not injected, because MAUI builds this page with a
        // parameterless constructor.
        _vm = MauiProgram.Services.GetRequiredService<MobileOnboardingWizardViewModel>();
        _vm.BoardChanged += OnBoardChanged;
        // Finished may be raised off the UI thread, so the switch to the main shell is posted to
        // the main thread.
        _vm.Finished += (_, _) =>
            MainThread.BeginInvokeOnMainThread(() =>
                MauiProgram.Services.GetRequiredService<MobileSessionHost>().ShowMain());

        // Picker items are added in the same order as the copy lists, so a picker index maps
        // straight back to a list entry; SelectedCountry, SelectedCurrency and the handler below
        // rely on this.
        foreach (var c in OnboardingWizardCopy.Countries)
            _countryPicker.Items.Add($"{c.Flag} {c.Name}");
        foreach (var c in OnboardingWizardCopy.Currencies)
            _currencyPicker.Items.Add($"{c.Flag} {c.Code} — {c.Name}");

        // Picking a country pre-selects that country's suggested currency, if the suggestion is in
        // the currency list. SelectedIndex -1 means the selection was cleared, and that case is
        // ignored.
        _countryPicker.SelectedIndexChanged += (_, _) =>
        {
            if (_countryPicker.SelectedIndex < 0) return;
            var code = OnboardingWizardCopy.Countries[_countryPicker.SelectedIndex].Code;
            var cur = OnboardingWizardCopy.SuggestedCurrency(code);
            var curIdx = OnboardingWizardCopy.Currencies.ToList().FindIndex(x => x.Code == cur);
            if (curIdx >= 0) _currencyPicker.SelectedIndex = curIdx;
        };

        var helpBtn = MobileAuthVisual.OutlineButton("Ayuda de este paso");
        // Shows the help text for the current step; if the view model has none for this step,
        // nothing opens.
        helpBtn.Clicked += async (_, _) =>
        {
            var help = _vm.CurrentHelp;
            if (help is null) return;
            await DisplayAlert(help.Title, help.Body, "Entendido");
        };

        _backBtn = MobileAuthVisual.OutlineButton("Atrás");
        // Back asks the view model to go to the previous step; the button only shows from step 2
        // onward, so this never asks for step 0 from the UI.
        _backBtn.Clicked += async (_, _) => await _vm.GoToAsync(_vm.Board.Step - 1);

        _skipBtn = new Button
        {
            Text = "Omitir paso",
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Muted,
            FontSize = 13,
        };
        // Skip moves ahead without saving what is in the current step's fields.
        _skipBtn.Clicked += async (_, _) => await _vm.GoToAsync(_vm.Board.Step + 1);

        _skipAllBtn = new Button
        {
            Text = "Omitir guía e ir al Dashboard",
            BackgroundColor = Colors.Transparent,
            TextColor = MobileAuthVisual.Muted,
            FontSize = 13,
        };
        // Skip-all sends the profile values as they stand, even when the user never reached step
        // 3. Empty name and email become "", and unselected pickers fall back to the fixed codes
        // in SelectedCountry and SelectedCurrency.
        _skipAllBtn.Clicked += async (_, _) =>
            await _vm.SkipAllAsync(
                _profileName.Text ?? "",
                _profileEmail.Text ?? "",
                _profileCompany.Text,
                SelectedCountry(),
                SelectedCurrency());

        _nextBtn = MobileAuthVisual.PrimaryButton("Siguiente");
        // Next is a named handler, not a lambda, because its behaviour depends on the step and it
        // catches errors.
        _nextBtn.Clicked += OnNext;

        _finishBtn = MobileAuthVisual.PrimaryButton("Finalizar e ir al Dashboard");
        _finishBtn.Clicked += async (_, _) => await _vm.FinishAsync();

        // Entries are wrapped in styled borders, but the pickers are added bare.
        _step3Panel = new VerticalStackLayout { Spacing = 12 };
        _step3Panel.Children.Add(WrapField(_profileName));
        _step3Panel.Children.Add(WrapField(_profileEmail));
        _step3Panel.Children.Add(WrapField(_profileCompany));
        _step3Panel.Children.Add(_countryPicker);
        _step3Panel.Children.Add(_currencyPicker);

        _footer.Children.Add(_backBtn);
        _footer.Children.Add(_skipBtn);
        _footer.Children.Add(_skipAllBtn);
        _footer.Children.Add(_nextBtn);
        _footer.Children.Add(_finishBtn);

        Content = new ScrollView
        {
            Content = new VerticalStackLayout
            {
                Padding = new Thickness(20, 40, 20, 32),
                Spacing = 12,
                Children =
                {
                    MobileAuthVisual.BrandBlock(GalnovexLocale.T("onboarding.pageTitle", "Guía de inicio")).Root,
                    _progress,
                    _bar,
                    _title,
                    _lead,
                    _why,
                    helpBtn,
                    _error,
                    _stepHost,
                    _footer,
                    MobileAuthNav.CreateHomeLink(this, "Salir al inicio"),
                },
            },
        };

        // Initialization runs on every Appearing, not only the first, so the board is reloaded
        // each time the page comes back into view.
        Appearing += async (_, _) => await _vm.InitializeAsync();
    }

    /// <summary>
    /// BoardChanged can fire from async continuations off the UI thread; posting Render keeps every
    /// control update on the main thread.
    /// </summary>
    private void OnBoardChanged() => MainThread.BeginInvokeOnMainThread(Render);

    /// <summary>
    /// Rebuilds the whole visible state from the board. It is the only place that sets button
    /// visibility and step content. It does not keep any controls between calls, except the step-3
    /// panel.
    /// </summary>
    private void Render()
    {
        var b = _vm.Board;
        _progress.Text = $"{_vm.ProgressLabel} · {_vm.ProgressPctLabel}";
        // The board gives a whole-number percentage and ProgressBar takes 0 to 1, so 50 becomes
        // 0.5.
        _bar.Progress = b.ProgressPct / 100.0;
        _title.Text = b.StepTitle;
        _lead.Text = b.StepLead;
        if (!string.IsNullOrWhiteSpace(b.StepWhy))
        {
            _why.Text = $"Por qué importa: {b.StepWhy}";
            _why.IsVisible = true;
        }
        else
            _why.IsVisible = false;

        // The error label follows the view model's message. Any message OnNext wrote straight to
        // the label is replaced by the next render.
        _error.Text = _vm.ErrorMessage ?? "";
        _error.IsVisible = !string.IsNullOrWhiteSpace(_vm.ErrorMessage);
        _footer.IsVisible = _vm.ShowNavFooter;
        _skipBtn.IsVisible = _vm.CanSkipStep;
        _skipAllBtn.IsVisible = _vm.CanSkipAll;
        // Next shows on steps 2 to 11 only. Step 1 moves on with its own start button, and step 12
        // shows Finish instead.
        _nextBtn.IsVisible = b.Step > 1 && b.Step < 12;
        _finishBtn.IsVisible = b.Step == 12;
        _backBtn.IsVisible = b.Step > 1;

        // Both are cleared before rebuilding; if _distEntries were kept, step 6 could save entries
        // for controls that are no longer on screen.
        _stepHost.Children.Clear();
        _distEntries.Clear();

        // A step number outside 1 to 12 leaves the step area empty while the header still renders.
        switch (b.Step)
        {
            case 1: BuildStep1(); break;
            case 2: BuildStep2(); break;
            case 3: BuildStep3(b); break;
            case 4: BuildStep4(b); break;
            case 5: BuildStep5(b); break;
            case 6: BuildStep6(b); break;
            case 7: BuildStep7(b); break;
            case 8: BuildStep8(b); break;
            case 9: BuildStep9(b); break;
            case 10: BuildStep10(b); break;
            case 11: BuildStep11(b); break;
            case 12: BuildStep12(b); break;
        }
    }

    private void BuildStep1()
    {
        var btn = MobileAuthVisual.PrimaryButton("Comenzar");
        // The start button jumps directly to step 2, which is why Next is hidden on step 1.
        btn.Clicked += async (_, _) => await _vm.GoToAsync(2);
        _stepHost.Children.Add(btn);
    }

    private void BuildStep2()
    {
        // Each flow stage becomes a bold title line followed by its wrapped body text, with no
        // input controls.
        foreach (var stage in OnboardingWizardCopy.FlowStages)
        {
            _stepHost.Children.Add(new Label { Text = $"• {stage.Title}", FontAttributes = FontAttributes.Bold, TextColor = MobileAuthVisual.Ink, FontSize = 14 });
            _stepHost.Children.Add(new Label { Text = stage.Body, TextColor = MobileAuthVisual.Muted, FontSize = 13, LineBreakMode = LineBreakMode.WordWrap });
        }
    }

    /// <summary>
    /// Loads the saved profile into the persistent controls before showing them, so what the user
    /// sees on returning to step 3 comes from the board, not from the last typing.
    /// </summary>
    private void BuildStep3(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        _profileName.Text = b.ProfileName;
        _profileEmail.Text = b.ProfileEmail;
        _profileCompany.Text = b.ProfileCompany;
        // Country must be set before currency: changing the country fires the suggestion handler
        // and overwrites the currency picker, and SelectCurrency then puts back the saved
        // currency. A code not in a list leaves that picker as it was.
        SelectCountry(b.Country);
        SelectCurrency(b.Currency);
        // Goes through AddStepContent because the same panel instance is added again on each
        // render of step 3.
        AddStepContent(_step3Panel);
    }

    private void BuildStep4(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        var name = new Entry { Placeholder = "Nombre de la fuente" };
        var add = MobileAuthVisual.SoftButton("Agregar fuente");
        add.Clicked += async (_, _) =>
        {
            // A null id means a new source. The box is cleared after the await, so the text stays
            // put until the call completes.
            await _vm.UpsertSourceAsync(null, name.Text ?? "");
            name.Text = "";
        };

        _stepHost.Children.Add(WrapField(name));
        _stepHost.Children.Add(add);

        // The suggested-defaults button is offered only while no source exists, so seeding cannot
        // add to a list the user has started.
        if (b.IncomeSources.Count == 0)
        {
            var defaults = MobileAuthVisual.OutlineButton("Usar sugeridas");
            defaults.Clicked += async (_, _) => await _vm.SeedSourcesAsync();
            _stepHost.Children.Add(defaults);
        }

        // Each row's remove action captures that source's id, so removing one row never affects
        // another.
        foreach (var s in b.IncomeSources)
            _stepHost.Children.Add(MakeListRow(s.Name, async () => await _vm.RemoveSourceAsync(s.Id)));
    }

    private void BuildStep5(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        var name = new Entry { Placeholder = "Nombre del fondo" };
        var add = MobileAuthVisual.SoftButton("Agregar fondo");
        add.Clicked += async (_, _) =>
        {
            await _vm.UpsertFundAsync(null, name.Text ?? "");
            name.Text = "";
        };

        _stepHost.Children.Add(WrapField(name));
        _stepHost.Children.Add(add);

        // As with sources, the seed button shows only while there are no funds.
        if (b.Funds.Count == 0)
        {
            var defaults = MobileAuthVisual.OutlineButton("Usar sugeridas");
            defaults.Clicked += async (_, _) => await _vm.SeedFundsAsync();
            _stepHost.Children.Add(defaults);
        }

        // The default percentage is formatted with invariant culture to one decimal, so 12.5 shows
        // as "12.5%" whatever the device locale.
        foreach (var f in b.Funds)
            _stepHost.Children.Add(MakeListRow($"{f.Name} ({f.DefaultPercentage.ToString("0.0", CultureInfo.InvariantCulture)}%)", async () => await _vm.RemoveFundAsync(f.Id)));
    }

    private void BuildStep6(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        // The total turns the first colour when it is within 0.01 of 100, so 99.995 counts as
        // complete and 99.9 does not.
        _stepHost.Children.Add(new Label
        {
            Text = $"Total: {b.DistributionTotal.ToString("0.0", CultureInfo.InvariantCulture)}% (debe ser 100%)",
            TextColor = Math.Abs(b.DistributionTotal - 100m) < 0.01m ? Color.FromArgb("#159A91") : Color.FromArgb("#B45309"),
        });

        foreach (var f in b.Funds)
        {
            // A fund with no saved share starts at "0". "0.##" drops trailing zeros, so 25.00
            // shows as "25" and 33.333 as "33.33".
            var pct = b.FundPercents.TryGetValue(f.Id, out var p) ? p.ToString("0.##", CultureInfo.InvariantCulture) : "0";
            var entry = new Entry { Placeholder = $"% {f.Name}", Text = pct, Keyboard = Keyboard.Numeric };
            // Registered by fund id so OnNext can send one parsed percentage per fund shown.
            _distEntries[f.Id] = entry;
            _stepHost.Children.Add(WrapField(entry));
        }
    }

    private void BuildStep7(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        var name = new Entry { Placeholder = "Acreedor" };
        var balance = new Entry { Placeholder = "Saldo", Keyboard = Keyboard.Numeric };
        var interest = new Entry { Placeholder = "Interés %", Keyboard = Keyboard.Numeric };
        var installments = new Entry { Placeholder = "Cuotas", Keyboard = Keyboard.Numeric };
        var monthly = new Entry { Placeholder = "Cuota mensual", Keyboard = Keyboard.Numeric };

        var add = MobileAuthVisual.SoftButton("Agregar deuda");
        add.Clicked += async (_, _) =>
        {
            // Every numeric box goes through the view model's ParseDecimal. The installment count
            // is then cast to int, which truncates toward zero, so 12.9 becomes 12.
            await _vm.AddDebtAsync(
                name.Text ?? "",
                MobileOnboardingWizardViewModel.ParseDecimal(balance.Text),
                MobileOnboardingWizardViewModel.ParseDecimal(interest.Text),
                (int)MobileOnboardingWizardViewModel.ParseDecimal(installments.Text),
                MobileOnboardingWizardViewModel.ParseDecimal(monthly.Text));
            // All five boxes are cleared only after the add call returns.
            name.Text = balance.Text = interest.Text = installments.Text = monthly.Text = "";
        };

        _stepHost.Children.Add(WrapField(name));
        _stepHost.Children.Add(WrapField(balance));
        _stepHost.Children.Add(WrapField(interest));
        _stepHost.Children.Add(WrapField(installments));
        _stepHost.Children.Add(WrapField(monthly));
        _stepHost.Children.Add(add);

        foreach (var d in b.Debts)
            _stepHost.Children.Add(MakeListRow($"{d.Creditor} — {d.RemainingBalance:N0}", async () => await _vm.RemoveDebtAsync(d.Id)));
    }

    private void BuildStep8(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        var name = new Entry { Placeholder = "Activo" };
        var value = new Entry { Placeholder = "Valor", Keyboard = Keyboard.Numeric };
        var add = MobileAuthVisual.SoftButton("Agregar activo");
        add.Clicked += async (_, _) =>
        {
            // The value goes through the same ParseDecimal as the other numeric boxes.
            await _vm.AddAssetAsync(name.Text ?? "", MobileOnboardingWizardViewModel.ParseDecimal(value.Text));
            name.Text = value.Text = "";
        };

        _stepHost.Children.Add(WrapField(name));
        _stepHost.Children.Add(WrapField(value));
        _stepHost.Children.Add(add);

        foreach (var a in b.Assets)
            _stepHost.Children.Add(MakeListRow($"{a.Name} — {a.Amount:N0}", async () => await _vm.RemoveAssetAsync(a.Id)));
    }

    private void BuildStep9(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        var title = new Entry { Placeholder = "Título del objetivo" };
        var target = new Entry { Placeholder = "Meta", Keyboard = Keyboard.Numeric };
        // The date stays plain text; it is passed as typed, or as null when blank, and the page
        // does no date parsing.
        var date = new Entry { Placeholder = "Fecha meta (AAAA-MM-DD)" };
        var fundPicker = new Picker();
        // Index 0 is the "no fund" choice, so fund k in the board sits at picker index k+1.
        fundPicker.Items.Add("Sin fondo");
        foreach (var f in b.Funds) fundPicker.Items.Add(f.Name);

        var add = MobileAuthVisual.SoftButton("Agregar objetivo");
        add.Clicked += async (_, _) =>
        {
            long? fundId = null;
            // Maps the picker back to a fund: index 2 gives Funds[1]. Index 0, or -1 when nothing
            // is picked, leaves fundId null. The upper bound check keeps the lookup inside the
            // funds list this render was built from.
            if (fundPicker.SelectedIndex > 0 && fundPicker.SelectedIndex - 1 < b.Funds.Count)
                fundId = b.Funds[fundPicker.SelectedIndex - 1].Id;
            await _vm.AddGoalAsync(
                title.Text ?? "",
                MobileOnboardingWizardViewModel.ParseDecimal(target.Text),
                string.IsNullOrWhiteSpace(date.Text) ? null : date.Text,
                fundId);
            title.Text = target.Text = date.Text = "";
        };

        _stepHost.Children.Add(WrapField(title));
        _stepHost.Children.Add(WrapField(target));
        _stepHost.Children.Add(WrapField(date));
        _stepHost.Children.Add(fundPicker);
        _stepHost.Children.Add(add);

        foreach (var g in b.Goals)
            _stepHost.Children.Add(MakeListRow($"{g.Title} — {g.ProgressPct:0}%", async () => await _vm.RemoveGoalAsync(g.Id)));
    }

    private void BuildStep10(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        var name = new Entry { Placeholder = "Descripción" };
        var amount = new Entry { Placeholder = "Monto", Keyboard = Keyboard.Numeric };
        var freq = new Picker { Title = "Frecuencia" };
        var freqs = new[]
        {
            ("daily", "Diario"), ("weekly", "Semanal"), ("biweekly", "Quincenal"),
            ("monthly", "Mensual"), ("quarterly", "Trimestral"), ("semiannual", "Semestral"), ("annual", "Anual"),
        };
        foreach (var (_, label) in freqs) freq.Items.Add(label);
        // Index 3 is the fourth entry, so a new expense defaults to the monthly frequency.
        freq.SelectedIndex = 3;

        var add = MobileAuthVisual.SoftButton("Agregar gasto recurrente");
        add.Clicked += async (_, _) =>
        {
            // The order here must match the freqs array above. An index of -1 or any other
            // unmatched index falls back to "monthly".
            var code = freq.SelectedIndex switch
            {
                0 => "daily", 1 => "weekly", 2 => "biweekly", 3 => "monthly",
                4 => "quarterly", 5 => "semiannual", 6 => "annual", _ => "monthly",
            };
            await _vm.AddExpenseAsync(name.Text ?? "", MobileOnboardingWizardViewModel.ParseDecimal(amount.Text), code);
            name.Text = amount.Text = "";
        };

        _stepHost.Children.Add(WrapField(name));
        _stepHost.Children.Add(WrapField(amount));
        _stepHost.Children.Add(freq);
        _stepHost.Children.Add(add);

        foreach (var e in b.RecurringExpenses)
            _stepHost.Children.Add(MakeListRow($"{e.Description} — {e.Amount:N0} ({e.FrequencyLabel})", async () => await _vm.RemoveExpenseAsync(e.Id)));
    }

    private void BuildStep11(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        // Once any cloud backup is connected, the step shows only a confirmation and offers no
        // further connect buttons.
        if (b.HasCloudConnection)
        {
            _stepHost.Children.Add(new Label { Text = "✓ Copia en la nube conectada.", TextColor = Color.FromArgb("#159A91") });
            return;
        }

        var google = MobileAuthVisual.OutlineButton("Conectar Google Drive");
        // The provider is chosen by a fixed string; the page passes it as is and the view model
        // handles the connection.
        google.Clicked += async (_, _) => await _vm.ConnectCloudAsync("google_drive");

        var onedrive = MobileAuthVisual.OutlineButton("Conectar OneDrive");
        onedrive.Clicked += async (_, _) => await _vm.ConnectCloudAsync("onedrive");

        _stepHost.Children.Add(google);
        _stepHost.Children.Add(onedrive);
        _stepHost.Children.Add(new Label
        {
            Text = "Opcional. Puedes configurarlo después en Copias de seguridad.",
            FontSize = 12,
            TextColor = MobileAuthVisual.Muted,
            LineBreakMode = LineBreakMode.WordWrap,
        });
    }

    private void BuildStep12(Galnovex.Application.ReadModels.OnboardingWizardBoard b)
    {
        // The summary is shown as key: value lines in the board's own order, and nothing on this
        // step can be edited.
        foreach (var kv in b.Summary)
            _stepHost.Children.Add(new Label { Text = $"{kv.Key}: {kv.Value}", FontSize = 14, TextColor = MobileAuthVisual.Ink });
    }

    /// <summary>
    /// async void because it is an event handler. The button is disabled while the save or step
    /// change runs, so a double tap cannot start a second call, and the finally block turns it back
    /// on even after an error.
    /// </summary>
    private async void OnNext(object? sender, EventArgs e)
    {
        _nextBtn.IsEnabled = false;
        try
        {
            switch (_vm.Board.Step)
            {
                // Step 3 saves the profile from the persistent controls, using the same fallbacks
                // as skip-all.
                case 3:
                    await _vm.SaveProfileAndNextAsync(
                        _profileName.Text ?? "",
                        _profileEmail.Text ?? "",
                        _profileCompany.Text,
                        SelectedCountry(),
                        SelectedCurrency());
                    break;
                case 6:
                    // Parses every step-6 entry by fund id; the view model decides whether the
                    // total is acceptable.
                    var percents = _distEntries.ToDictionary(kv => kv.Key, kv => MobileOnboardingWizardViewModel.ParseDecimal(kv.Value.Text));
                    await _vm.SaveDistributionAndNextAsync(percents);
                    break;
                default:
                    // Every other step just moves ahead; its data was already saved by its own add
                    // and remove buttons.
                    await _vm.GoToAsync(_vm.Board.Step + 1);
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any exception from the save is shown as its message in the error label, and the
            // wizard stays on the current step.
            _error.Text = ex.Message;
            _error.IsVisible = true;
        }
        finally
        {
            _nextBtn.IsEnabled = true;
        }
    }

    /// <summary>
    /// Used for controls that outlive a render, so one instance can be hosted again without being
    /// rebuilt.
    /// </summary>
    private void AddStepContent(VisualElement view)
    {
        DetachFromParent(view);
        _stepHost.Children.Add(view);
    }

    /// <summary>
    /// Covers three kinds of parent: any Layout, and a ContentView or Border only when the view is
    /// its Content. Any other parent is left alone.
    /// </summary>
    private static void DetachFromParent(VisualElement view)
    {
        switch (view.Parent)
        {
            case Layout layout:
                layout.Children.Remove(view);
                break;
            case ContentView contentView when contentView.Content == view:
                contentView.Content = null;
                break;
            case Border border when border.Content == view:
                border.Content = null;
                break;
        }
    }

    /// <summary>
    /// Returns the code of the picked country. With nothing picked, or an index outside the list,
    /// it returns the fixed fallback code.
    /// </summary>
    private string SelectedCountry()
    {
        var i = _countryPicker.SelectedIndex;
        return i >= 0 && i < OnboardingWizardCopy.Countries.Count ? OnboardingWizardCopy.Countries[i].Code : "CO";
    }

    /// <summary>
    /// Same mapping as SelectedCountry, over the currency list and with its own fallback code.
    /// </summary>
    private string SelectedCurrency()
    {
        var i = _currencyPicker.SelectedIndex;
        return i >= 0 && i < OnboardingWizardCopy.Currencies.Count ? OnboardingWizardCopy.Currencies[i].Code : "COP";
    }

    /// <summary>
    /// Matching on the code is exact and case-sensitive. An unknown code leaves the current
    /// selection, which may be the previous one or none.
    /// </summary>
    private void SelectCountry(string code)
    {
        var idx = OnboardingWizardCopy.Countries.ToList().FindIndex(c => c.Code == code);
        if (idx >= 0) _countryPicker.SelectedIndex = idx;
    }

    private void SelectCurrency(string code)
    {
        var idx = OnboardingWizardCopy.Currencies.ToList().FindIndex(c => c.Code == code);
        if (idx >= 0) _currencyPicker.SelectedIndex = idx;
    }

    /// <summary>
    /// Styles the entry in place, then gives it a rounded, bordered white frame. The entry itself
    /// is returned inside the frame, not copied.
    /// </summary>
    private static View WrapField(Entry entry)
    {
        MobileAuthVisual.StyleField(entry);
        return new Border
        {
            Stroke = MobileAuthVisual.FieldBorder,
            StrokeThickness = 1,
            BackgroundColor = Colors.White,
            Padding = new Thickness(12, 0),
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Content = entry,
        };
    }

    /// <summary>
    /// Builds one list line: the text fills the star column and wraps, and a fixed-width remove
    /// button sits in the auto column. The board is refreshed by the view model after onRemove, not
    /// by this row.
    /// </summary>
    private static View MakeListRow(string text, Func<Task> onRemove)
    {
        var removeBtn = new Button
        {
            Text = "✕",
            BackgroundColor = Colors.Transparent,
            TextColor = Color.FromArgb("#EF4444"),
            FontSize = 12,
            Padding = 0,
            WidthRequest = 36,
        };
        removeBtn.Clicked += async (_, _) => await onRemove();

        var g = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto) },
            Padding = new Thickness(12, 8),
            BackgroundColor = Colors.White,
        };
        g.Add(new Label { Text = text, VerticalOptions = LayoutOptions.Center, LineBreakMode = LineBreakMode.WordWrap }, 0, 0);
        g.Add(removeBtn, 1, 0);

        return new Border
        {
            Stroke = MobileAuthVisual.FieldBorder,
            StrokeThickness = 1,
            StrokeShape = new RoundRectangle { CornerRadius = 10 },
            Content = g,
            Margin = new Thickness(0, 2, 0, 2),
        };
    }
}
