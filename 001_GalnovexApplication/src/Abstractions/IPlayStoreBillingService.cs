namespace Galnovex.Application.Abstractions;

/// <summary>Google Play billing for the licence purchase; no caller uses a member yet.</summary>
public interface IPlayStoreBillingService;

/// <summary>A completed Play purchase; no caller reads a member yet.</summary>
public sealed class PlayBillingPurchase;
