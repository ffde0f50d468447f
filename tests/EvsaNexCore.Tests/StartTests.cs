using EvsaNex.Core.Manifest;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class StartTests
{
    private const string Manifest = """
        {
          "schemaVersion": 1,
          "communityName": "Convoi du Nord",
          "game": { "requiredVersion": "1.53", "maxConvoySize": 128 },
          "mods": []
        }
        """;

    [Fact]
    public async Task ManifestLoader_reads_a_local_manifest_and_refuses_a_damaged_one()
    {
        using var folder = new TempFolder();
        using var http = new HttpClient();
        var loader = new ManifestLoader(http);

        var loaded = await loader.LoadWithCacheAsync(folder.Write("manifest.json", Manifest), CancellationToken.None);

        Assert.Equal("Convoi du Nord", loaded.Manifest.CommunityName);
        Assert.Equal(128, loaded.Manifest.Game.MaxConvoySize);
        Assert.True(loaded.IsLocalFile);
        await Assert.ThrowsAsync<ManifestException>(() =>
            loader.LoadAsync(folder.Write("broken.json", Manifest[..40]), CancellationToken.None));
    }
}
