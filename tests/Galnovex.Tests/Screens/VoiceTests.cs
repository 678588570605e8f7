/*
 * Drives the voice quick-entry view model the way a user typing would. Open takes the view model
 * bound to the page and starts a conversation, Say submits one typed answer and waits for the host
 * to go idle, and Last reads the newest chat message. Each test checks the prompts, confirmation
 * flag and messages after each answer. It then reads module lists through LoadModuleList to see
 * which movements were actually stored.
 */
using Galnovex.Application.UseCases;
using Galnovex.Domain.Finance;
using Galnovex.Mobile.Shared.ViewModels;
using Galnovex.Mobile.Shared.Voice;
using Galnovex.Mobile.Views;
using Galnovex.Tests.Host;

namespace Galnovex.Tests.Screens;

/// <summary>Voice quick entry driven by typing on its page: phrase, confirmation, the saved movement.</summary>
[Collection(nameof(AppStartCollection))]
public sealed class VoiceTests
{
    private static MobileVoiceQuickEntryViewModel Open(ScreenHost app)
    {
        // The view model is read from the resolved page's BindingContext, so the tests act on the
        // same instance the page is bound to.
        var vm = (MobileVoiceQuickEntryViewModel)app.Get<MobileVoiceQuickEntryPage>().BindingContext;
        // Must run before Say or Last: it posts the opening prompt, which the first test expects
        // to equal the prompt of a fresh VoiceConversationState.
        vm.InitializeConversation();
        return vm;
    }

    private static void Say(ScreenHost app, MobileVoiceQuickEntryViewModel vm, string text)
    {
        vm.Transcript = text;
        vm.SubmitAnswerCommand.Execute(null);
        // Idle lets work started by the command settle before assertions read chat messages or
        // flags.
        app.Idle();
    }

    /// <summary>
    /// The index ^1 throws on an empty list, so this relies on Open having already posted a prompt.
    /// </summary>
    private static string Last(MobileVoiceQuickEntryViewModel vm) => vm.ChatMessages[^1].Text;

    private static Galnovex.Application.ReadModels.ModuleListReadModel Load(ScreenHost app, string module) =>
        app.Run(() => app.Get<LoadModuleList>().ExecuteAsync(module));

    [Fact]
    public void Typed_phrases_become_an_expense_an_income_and_a_debt_after_confirmation()
    {
        using var app = new ScreenHost();
        var vm = Open(app);
        var kindPrompt = VoiceConversationEngine.GetPrompt(new VoiceConversationState());
        Assert.Equal(kindPrompt, Last(vm));

        // Without a payment method the confirmed expense is refused and nothing is stored.
        Say(app, vm, "gasté 45 mil en almuerzo con tarjeta");
        Assert.True(vm.ShowConfirmation);
        Assert.StartsWith("Gasto de $ 45.000 en Almuerzo", Last(vm));
        // Confirming before any payment method exists must set ErrorMessage and store no expense
        // row.
        app.Run(() => vm.ConfirmSaveCommand.ExecuteAsync(null));
        Assert.Equal(string.Format(VoiceUserMessages.SaveFailed, "No hay métodos de pago configurados."), vm.ErrorMessage);
        Assert.Empty(Load(app, "expenses").Rows);

        app.Run(async () => await app.Get<SaveSetupCatalog>().CreatePaymentMethodAsync("Tarjeta", "card", userId: app.UserId));
        app.Run(async () => await app.Get<IFinancialEngine>().RegisterIncomeSourceAsync(app.UserId, new IncomeSourceWriteData("Salario", "", "#159A91", "wallet", true)));
        // The same pending expense is confirmed again without repeating the phrase, so the
        // confirmation survived the failed save.
        app.Run(() => vm.ConfirmSaveCommand.ExecuteAsync(null));
        Assert.Null(vm.ErrorMessage);
        Assert.Equal("Gasto #1 guardado.", vm.SuccessMessage);
        // After a successful save the conversation is back at the opening kind prompt.
        Assert.Equal(kindPrompt, Last(vm));
        Assert.False(vm.ShowConfirmation);

        // A typed "sí" confirms as the button does.
        Say(app, vm, "recibí 3 millones de salario");
        Assert.Equal("Ingreso de $ 3.000.000 de Salario. ¿Deseas guardarlo?", Last(vm));
        Say(app, vm, "sí");
        Assert.Null(vm.ErrorMessage);
        Assert.Equal("Ingreso #1 guardado.", vm.SuccessMessage);

        Say(app, vm, "nueva deuda de 200 mil con el banco");
        Assert.True(vm.ShowConfirmation, Last(vm));
        Say(app, vm, "sí");
        Assert.Equal("Deuda registrada.", vm.SuccessMessage);

        var expense = Assert.Single(Load(app, "expenses").Rows);
        // The stored description keeps "con tarjeta" and is title-cased, though the confirmation
        // text only showed "Almuerzo".
        Assert.Equal(("Almuerzo Con Tarjeta", 45000m), (expense.Primary, expense.Amount));
        Assert.Single(Load(app, "incomes").Rows);
        var debt = Assert.Single(Load(app, "debts").DebtRows);
        Assert.Equal(("El Banco", 200000m), (debt.Acreedor, debt.Principal));
    }

    [Fact]
    public void Unclear_answers_get_the_engines_re_ask_and_a_no_goes_back_to_the_detail()
    {
        using var app = new ScreenHost();
        var vm = Open(app);
        Say(app, vm, "el perro ladra");
        Assert.Equal(VoiceUserMessages.MissingKind, Last(vm));
        Say(app, vm, "   ");
        Assert.Equal(VoiceUserMessages.EmptyTranscript, vm.ErrorMessage);

        Say(app, vm, "nuevo gasto");
        Say(app, vm, "nada que ver");
        Assert.Equal(VoiceUserMessages.MissingAmount, Last(vm));
        Say(app, vm, "20 mil");
        Say(app, vm, "transporte");
        Assert.True(vm.ShowConfirmation);
        Say(app, vm, "quizás");
        // ConfirmUnrecognized is the second-to-last message, so another message follows the
        // re-ask.
        Assert.Equal(VoiceUserMessages.ConfirmUnrecognized, vm.ChatMessages[^2].Text);
        Say(app, vm, "no");
        Assert.False(vm.ShowConfirmation);
        Assert.Equal(VoiceUserMessages.ConfirmDeclined, vm.ChatMessages[^2].Text);

        vm.ResetConversationCommand.Execute(null);
        // Reset leaves exactly one message in the chat.
        Assert.Single(vm.ChatMessages);
        // The mic is a device: the toolkit stand-in has no recognizer, and the page says so.
        app.Run(() => vm.MicPressedAsync());
        Assert.False(vm.IsListening);
        Assert.Equal(VoiceUserMessages.SpeechUnavailable, vm.ErrorMessage);
    }
}
