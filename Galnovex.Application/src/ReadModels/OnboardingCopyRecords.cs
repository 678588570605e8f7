namespace Galnovex.Application.ReadModels;

/// <summary>Step of the money flow explained in the onboarding wizard.</summary>
public sealed record OnboardingFlowStage(string Title, string Body);

/// <summary>Currency offered in the onboarding wizard.</summary>
public sealed record OnboardingCurrencyOption(string Code, string Flag, string Name);

/// <summary>Help text of one onboarding wizard step.</summary>
public sealed record OnboardingHelpCopy(string Title, string Body);
