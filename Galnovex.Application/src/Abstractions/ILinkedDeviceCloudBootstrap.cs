namespace Galnovex.Application.Abstractions;

/// <summary>Sets up cloud sync on a device linked by QR.</summary>
public interface ILinkedDeviceCloudBootstrap
{
    Task TryBootstrapAsync(long userId, CancellationToken ct = default);
}
