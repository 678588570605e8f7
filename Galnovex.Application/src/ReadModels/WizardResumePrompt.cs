namespace Galnovex.Application.ReadModels;

/// <summary>Invitation to resume a postponed onboarding wizard at its stored step.</summary>
public sealed class WizardResumePrompt
{
    /// <summary>The prompt for a wizard that was not postponed.</summary>
    public static WizardResumePrompt Hidden { get; } = new();

    public bool Visible { get; init; }
    public int Step { get; init; } = 1;
    public int TotalSteps { get; init; } = 12;
}
