using System.Reflection;
using Galnovex.Application.Abstractions;
using Galnovex.Application.UseCases;

namespace Galnovex.Tests.Application;

public sealed class AuthLaunchTests
{
    /// <summary>Answers each interface member by name from <see cref="Answers"/> and records the calls.</summary>
    public class Fake : DispatchProxy
    {
        public Dictionary<string, object?> Answers { get; } = [];
        public List<string> Calls { get; } = [];

        protected override object? Invoke(MethodInfo? method, object?[]? args)
        {
            // Property getters are recorded under their accessor names, which is why the answers
            // use the key "get_UserId".
            Calls.Add(method!.Name);
            // Unanswered members get Task.CompletedTask, so void-returning async members such as
            // ClearAsync succeed without setup. Any member that returns a value needs an entry in
            // Answers.
            return Answers.TryGetValue(method.Name, out var value) ? value : Task.CompletedTask;
        }
    }

    private static T Create<T>(out Fake fake, params (string Member, object? Answer)[] answers) where T : class
    {
        var proxy = DispatchProxy.Create<T, Fake>();
        // DispatchProxy.Create returns an instance that derives from Fake, so the cast through
        // object reaches its Answers and Calls.
        fake = (Fake)(object)proxy;
        foreach (var (member, answer) in answers) fake.Answers[member] = answer;
        return proxy;
    }

    private static async Task<(AuthLaunchDecision Decision, Fake Session, Fake Wizard)> Run(
        bool restores, long? userId, string? passwordHash, bool hasUsers, bool ensure = false, bool complete = false)
    {
        // A null hash means FindByIdAsync finds no user. The record's id 7 matches the session
        // user id the tests pass.
        var user = passwordHash is null ? null : new AuthUserRecord(7, "Ana", "ana@mail.co", passwordHash, "CO", null, null);
        var session = Create<IAuthSession>(out var s, ("TryRestoreAsync", Task.FromResult(restores)), ("get_UserId", userId));
        var store = Create<IAuthStore>(out _, ("FindByIdAsync", Task.FromResult(user)), ("HasRegisteredUsersAsync", Task.FromResult(hasUsers)));
        var wizard = Create<IOnboardingWizardStore>(out var w,
            ("EnsureLaunchStateAsync", Task.FromResult(ensure)), ("IsWizardCompleteAsync", Task.FromResult(complete)));
        return (await new ResolveAuthLaunch(store, session, wizard).ExecuteAsync(), s, w);
    }

    [Theory]
    [InlineData(false, null, true, AuthLaunchDecision.Login)]
    [InlineData(false, null, false, AuthLaunchDecision.Register)]
    [InlineData(true, null, true, AuthLaunchDecision.Login)] // restored but without user id
    public async Task Without_restored_user_goes_to_login_or_registration(bool restores, long? userId, bool hasUsers, AuthLaunchDecision expected)
    {
        // A stored hash is supplied, so only the restore result and the user id decide these
        // cases.
        var (decision, session, _) = await Run(restores, userId, "hash", hasUsers);

        Assert.Equal(expected, decision);
        Assert.DoesNotContain("ClearAsync", session.Calls);
    }

    [Theory]
    [InlineData(null, true, AuthLaunchDecision.Login)]
    [InlineData(" ", false, AuthLaunchDecision.Register)]
    public async Task Restored_session_of_missing_or_passwordless_user_is_cleared(string? passwordHash, bool hasUsers, AuthLaunchDecision expected)
    {
        var (decision, session, _) = await Run(true, 7, passwordHash, hasUsers);

        Assert.Equal(expected, decision);
        Assert.Contains("ClearAsync", session.Calls);
    }

    [Theory]
    [InlineData(true, false, AuthLaunchDecision.MainApp, false)]
    [InlineData(false, true, AuthLaunchDecision.MainApp, true)]
    [InlineData(false, false, AuthLaunchDecision.Onboarding, true)]
    public async Task Valid_session_goes_to_app_when_wizard_complete_else_onboarding(bool ensure, bool complete, AuthLaunchDecision expected, bool completionChecked)
    {
        var (decision, session, wizard) = await Run(true, 7, "hash", hasUsers: true, ensure, complete);

        Assert.Equal(expected, decision);
        // IsWizardCompleteAsync is consulted only when EnsureLaunchStateAsync returns false. A
        // true result goes straight to MainApp.
        Assert.Equal(completionChecked, wizard.Calls.Contains("IsWizardCompleteAsync"));
        Assert.DoesNotContain("ClearAsync", session.Calls);
    }
}
