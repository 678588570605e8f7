namespace Galnovex.Application.Abstractions;

/// <summary>Landing site API client; no caller uses a member yet.</summary>
public interface ILandingPlayApiClient;
