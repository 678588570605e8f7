using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;

namespace Galnovex.Host;

/// <summary>
/// Alerts, action sheets and prompts, and the file picker's question. MAUI asks the window's services
/// for the keyed functions below; the host prints the dialog and completes it with the next
/// <c>answer</c> line. Dialogs shown while one is open wait in line.
/// </summary>
public sealed class Dialogs(TextWriter output)
{
    private readonly Queue<Dialog> _open = new();

    public bool IsOpen
    {
        get
        {
            lock (_open)
            {
                return _open.Count > 0;
            }
        }
    }

    // MAUI hands each answer on to the page that asked.
    public Task<bool> Alert(Page page, AlertArguments a)
    {
        string[] choices = a.Accept is null ? [a.Cancel] : [a.Accept, a.Cancel];
        return Open($"alert: {a.Title}", a.Message, choices).ContinueWith(t => a.Accept is not null && t.Result.Index == 0, TaskScheduler.Default);
    }

    public Task<string> ActionSheet(Page page, ActionSheetArguments a)
    {
        var choices = a.Buttons.Append(a.Destruction).Append(a.Cancel).OfType<string>().ToArray();
        return Open($"action sheet: {a.Title}", null, choices).ContinueWith(t => t.Result.Text!, TaskScheduler.Default);
    }

    public Task<string> Prompt(Page page, PromptArguments a)
    {
        string?[] hints = [a.Message, string.IsNullOrEmpty(a.Placeholder) ? null : $"[{a.Placeholder}]", string.IsNullOrEmpty(a.InitialValue) ? null : $"(now: {a.InitialValue})"];
        return Open($"prompt: {a.Title}", string.Join(" ", hints.Where(h => !string.IsNullOrEmpty(h))), []).ContinueWith(t => t.Result.Text!, TaskScheduler.Default);
    }

    /// <summary>The file picker's question: the path of the file to pick (null when none is given).</summary>
    public Task<string?> PickFile(string? title) =>
        Open($"file picker: {title}", "path of the file", []).ContinueWith(t => t.Result.Text, TaskScheduler.Default);

    /// <summary>
    /// Answers the open dialog: a choice number for alerts and action sheets, the text for a prompt
    /// (nothing cancels it). Returns false with a message when the answer does not fit.
    /// </summary>
    public bool Answer(string text, out string? error)
    {
        Dialog dialog;
        lock (_open)
        {
            if (_open.Count == 0)
            {
                error = "no dialog is open";
                return false;
            }

            dialog = _open.Peek();
        }

        var answer = new Choice(-1, text.Length == 0 ? null : text);
        if (dialog.Choices.Length > 0)
        {
            if (!int.TryParse(text, out var i) || i < 1 || i > dialog.Choices.Length)
            {
                error = $"answer 1..{dialog.Choices.Length}";
                return false;
            }

            answer = new Choice(i - 1, dialog.Choices[i - 1]);
        }

        lock (_open)
        {
            _open.Dequeue();
        }

        ShowNext();
        error = null;
        dialog.Answered.SetResult(answer);
        return true;
    }

    /// <summary>Adds the three keyed services to the window's services.</summary>
    public object? Service(Type type, object? key) => key switch
    {
        "Microsoft.Maui.Controls.DisplayAlert" when type == typeof(Func<Page, AlertArguments, Task<bool>>) =>
            new Func<Page, AlertArguments, Task<bool>>(Alert),
        "Microsoft.Maui.Controls.DisplayActionSheet" when type == typeof(Func<Page, ActionSheetArguments, Task<string>>) =>
            new Func<Page, ActionSheetArguments, Task<string>>(ActionSheet),
        "Microsoft.Maui.Controls.DisplayPrompt" when type == typeof(Func<Page, PromptArguments, Task<string>>) =>
            new Func<Page, PromptArguments, Task<string>>(Prompt),
        _ => null,
    };

    private Task<Choice> Open(string title, string? message, string[] choices)
    {
        var dialog = new Dialog(title, message, choices, new TaskCompletionSource<Choice>(TaskCreationOptions.RunContinuationsAsynchronously));
        bool first;
        lock (_open)
        {
            _open.Enqueue(dialog);
            first = _open.Count == 1;
        }

        if (first)
        {
            ShowNext();
        }

        return dialog.Answered.Task;
    }

    private void ShowNext()
    {
        Dialog dialog;
        lock (_open)
        {
            if (_open.Count == 0)
            {
                return;
            }

            dialog = _open.Peek();
        }

        var text = new StringWriter();
        text.WriteLine($"-- {dialog.Title}");
        if (!string.IsNullOrEmpty(dialog.Message))
        {
            text.WriteLine(dialog.Message);
        }

        for (var i = 0; i < dialog.Choices.Length; i++)
        {
            text.WriteLine($"  {i + 1}. {dialog.Choices[i]}");
        }

        text.WriteLine(dialog.Choices.Length > 0 ? "(answer N)" : "(answer text; answer alone cancels)");
        output.Write(text.ToString());
    }

    private sealed record Choice(int Index, string? Text);

    private sealed record Dialog(string Title, string? Message, string[] Choices, TaskCompletionSource<Choice> Answered);
}

/// <summary>The app's services, plus the dialog functions MAUI looks up by key.</summary>
public sealed class HostServices(IServiceProvider inner, Dialogs dialogs) : IServiceProvider, IKeyedServiceProvider
{
    public object? GetService(Type serviceType) => inner.GetService(serviceType);

    public object? GetKeyedService(Type serviceType, object? serviceKey) =>
        dialogs.Service(serviceType, serviceKey) ?? (inner as IKeyedServiceProvider)?.GetKeyedService(serviceType, serviceKey);

    public object GetRequiredKeyedService(Type serviceType, object? serviceKey) =>
        GetKeyedService(serviceType, serviceKey)
        ?? throw new InvalidOperationException($"No service {serviceType} for key {serviceKey}.");
}
