/*
 * Possible launch outcomes: register, log in, onboarding, main app, license, or trial
 * continuation.
 */
namespace Galnovex.Application.UseCases;

public enum AuthLaunchDecision
{
    Register,
    Login,
    Onboarding,
    MainApp,
    LicenseRequired,
    TrialContinuation,
}
