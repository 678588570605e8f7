/*
 * Checks that the update check, pointed at a local feed serving three releases, reports the
 * highest android release and carries its mandatory flag, download URL and release notes into the
 * result.
 */
using Galnovex.Application.UseCases;
using Galnovex.Stubs;

namespace Galnovex.Tests.Infrastructure;

[Collection(ProcessEnvironment.Name)]
public sealed class UpdateTests
{
    [Fact]
    public async Task The_update_check_reports_the_newest_release_published_for_the_platform()
    {
        // The wired platform is android at version 1.0.0.
        using var feed = new UpdateServer(
            new UpdateServer.Release("1.2.0", "https://downloads.example.test/galnovex-1.2.0.apk", Platform: "android"),
            new UpdateServer.Release("1.3.1", "https://downloads.example.test/galnovex-1.3.1.apk", Mandatory: true,
                Platform: "android", ReleaseNotes: ["Informe ejecutivo nuevo", "Correcciones"]),
            new UpdateServer.Release("2.0.0", "https://downloads.example.test/galnovex-2.0.0.msix", Platform: "windows"));
        // feed.Start returns the feed's address, which the host receives as
        // GALNOVEX365_UPDATES_URL.
        using var host = new InfraHost(new Dictionary<string, string> { ["GALNOVEX365_UPDATES_URL"] = feed.Start() });

        var result = await host.Get<CheckForAppUpdate>().ExecuteAsync();

        Assert.True(result.CheckSucceeded, result.Message);
        Assert.True(result.UpdateAvailable, result.Message);
        // 1.3.1 beats 1.2.0 by version, and 2.0.0 is skipped as a windows release even though it
        // is higher.
        Assert.Equal("1.3.1", result.Release!.Version);
        Assert.True(result.Release.Mandatory);
        Assert.Equal("https://downloads.example.test/galnovex-1.3.1.apk", result.Release.DownloadUrl);
        Assert.Equal(["Informe ejecutivo nuevo", "Correcciones"], result.Release.ReleaseNotes);
    }
}
