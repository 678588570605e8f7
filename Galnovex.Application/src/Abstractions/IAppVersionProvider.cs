namespace Galnovex.Application.Abstractions;

/// <summary>Version of the running app.</summary>
public interface IAppVersionProvider
{
    string CurrentVersion { get; }
}
