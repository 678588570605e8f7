/*
 * Reports the running system as "android" or "ios", and as "windows" for any other system.
 */
using Galnovex.Application.Abstractions;

namespace Galnovex.Mobile.Services;

public sealed class MobileUpdatePlatformProvider : IUpdatePlatformProvider
{
    public string Platform => OperatingSystem.IsAndroid() ? "android"
        : OperatingSystem.IsIOS() ? "ios"
        : "windows";
}
