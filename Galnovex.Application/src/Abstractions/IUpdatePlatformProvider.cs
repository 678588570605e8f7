namespace Galnovex.Application.Abstractions;

/// <summary>Platform name used to query the update feed.</summary>
public interface IUpdatePlatformProvider
{
    string Platform { get; }
}
