/*
 * These tests exercise the launcher update path against a loopback HTTP server. UpdateClient
 * fetches a feed and its signature and parses them, and UpdateFeedParser rates the result against
 * the running version. FolderUpdateInstaller and UpdateInstaller then download, verify, stage,
 * swap in, roll back and clean up. The helpers at the bottom build the feed text, sign it with
 * Ed25519 over the purpose domain followed by the bytes, pack zip packages with a marker file, and
 * emit tiny assemblies whose attributes carry a product name and version. Each test owns its
 * temporary folder, server and HttpClient and disposes them at the end.
 */
using System.IO.Compression;
using System.Reflection;
using System.Reflection.Emit;
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Signing;
using EvsaNex.Core.Tests.Support;
using EvsaNex.Core.Update;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace EvsaNex.Core.Tests;

public sealed class UpdateTests
{
    /// <summary>
    /// The release every helper feed announces. It matches "2.4.1" in FeedJson and the version of
    /// the launchers packed as the new release.
    /// </summary>
    private static readonly Version Release = new(2, 4, 1);

    [Fact]
    public async Task The_signed_feed_from_the_server_leads_FolderUpdateInstaller_to_stage_its_package_and_refuse_a_wrong_hash()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        // The running launcher sits in an EvsaNex folder beside the marker, so the folder lists
        // only package entries and RefusalReason below returns null.
        var exe = folder.Write("EvsaNex/" + Branding.ExeFileName, Launcher("2.3.0"));
        folder.Write("EvsaNex/" + LauncherPackage.MarkerFileName, Marker);
        // The informational version carries "+c0ffee" build metadata. The assertion that VersionOf
        // returns 2.4.1 shows the metadata is ignored.
        var zip = Package(Launcher("2.4.1+c0ffee"));
        var zipUrl = server.Serve("EvsaNex-2.4.1.zip", zip);
        var key = new Ed25519PrivateKeyParameters(RandomNumberGenerator.GetBytes(32));
        // The exe URL is pointed at the server but never served. The null zip becomes a package
        // object whose hash is upper-case hex from Convert.ToHexString, and the expected feed
        // further down uses lower case, so the parser normalises the hash.
        var json = FeedJson.Replace("https://127.0.0.1/a.exe", new Uri(server.BaseAddress, "a.exe").ToString())
            .Replace("\"zip\":null", $$"""
                "zip":{"url":"{{zipUrl}}","sizeBytes":{{zip.Length}},"sha256":"{{Convert.ToHexString(SHA256.HashData(zip))}}"}
                """);
        var feedUrl = Publish(server, json, key);
        var installer = new FolderUpdateInstaller(new VerifiedDownloader(http), folder.Combine("downloads"));

        var feed = await new UpdateClient(http, Trusting(key)).GetFeedAsync(feedUrl);

        // The feed is requested first and the signature beside it second. No other request is
        // made.
        Assert.Equal(["/update.json", "/update.json" + TrustedSignatures.PurposeSuffix], server.Requests);
        Assert.Equal((Release, new Version(2, 0, 0), "Corrections"), (feed.Version, feed.MinimumVersion, feed.Notes));
        Assert.Equal(new UpdateFeed.Package(zipUrl, zip.Length, Convert.ToHexStringLower(SHA256.HashData(zip))), feed.Zip);
        Assert.Equal(UpdateKind.Optional, UpdateFeedParser.Evaluate(feed, new Version(2, 3, 0, 0)));
        Assert.Null(FolderUpdateInstaller.RefusalReason(Path.GetDirectoryName(exe)!));
        var staged = await installer.DownloadAsync(feed, exe, null, CancellationToken.None);

        Assert.Equal(Path.Combine(FolderUpdateInstaller.StagedFolder(Path.GetDirectoryName(exe)!), Branding.ExeFileName), staged);
        Assert.Equal(Release, FolderUpdateInstaller.VersionOf(staged));
        Assert.True(LauncherPackage.IsPackageFolder(Path.GetDirectoryName(staged)!));
        // Removing the staged folder lets the refused download below prove that it leaves no
        // staged folder behind.
        Directory.Delete(Path.GetDirectoryName(staged)!, true);
        // Same URL and same bytes, so the size matches, but the announced hash is that of the
        // marker text. The download therefore fails on the hash alone.
        var refused = await Assert.ThrowsAsync<ModVerificationException>(() =>
            installer.DownloadAsync(Feed(feed.Zip!.Url, zip, Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(Marker)))), exe, null, CancellationToken.None));
        Assert.Equal(ModVerificationFailure.WrongHash, refused.Failure);
        Assert.False(Directory.Exists(Path.GetDirectoryName(staged)));
        Assert.Empty(Directory.GetFileSystemEntries(folder.Combine("downloads")));
    }

    /// <summary>
    /// Each row either picks a transport mode or replaces an exact substring of FeedJson, then
    /// expects a fragment of the French refusal reason. For example, "sha256":"g makes the first
    /// hash character non-hex, and "ab" in the last row is too short to be read.
    /// </summary>
    [Theory]
    [InlineData("ftp", "", "", "L'adresse de mise à jour doit commencer par https://.")]
    [InlineData("absent", "", "", "Impossible de joindre le serveur de mise à jour : ")]
    [InlineData("padded", "", "", "trop grande")]
    [InlineData("unsigned", "", "", "n'est pas signée par ta communauté")]
    [InlineData("signed other bytes", "", "", "n'est pas signée par ta communauté")]
    [InlineData("", "{", "[{", "illisible : ")]
    [InlineData("", "\"version\":\"2.4.1\"", "\"version\":\"2.4.1-beta\"", "illisible : version illisible.")]
    [InlineData("", "\"version\":\"2.4.1\"", "\"version\":241", "illisible : ")]
    [InlineData("", "\"minimumVersion\":\"2.0\"", "\"minimumVersion\":\"deux\"", "version minimale illisible")]
    [InlineData("", "https://127.0.0.1/a.exe", "http://example.com/a.exe", "l'adresse du fichier doit commencer par https://")]
    [InlineData("", "\"sizeBytes\":10", "\"sizeBytes\":0", "taille du fichier illisible")]
    [InlineData("", "\"sha256\":\"a", "\"sha256\":\"g", "empreinte SHA-256 illisible")]
    [InlineData("", "\"zip\":null", "\"zip\":\"a.zip\"", "« zip » n'est pas un objet")]
    [InlineData("", "\"zip\":null", "\"zip\":{\"url\":\"https://127.0.0.1/a.zip\",\"sizeBytes\":5,\"sha256\":\"ab\"}", "empreinte SHA-256 illisible")]
    public async Task UpdateClient_refuses_a_feed_it_cannot_reach_read_or_trust(string mode, string field, string replaced, string reason)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var key = new Ed25519PrivateKeyParameters(RandomNumberGenerator.GetBytes(32));
        // Padding with 70,000 spaces keeps the JSON valid but makes the body large enough to be
        // refused as too big.
        var json = (field == "" ? FeedJson : FeedJson.Replace(field, replaced)) + (mode == "padded" ? new string(' ', 70_000) : "");
        // "absent" points at a path the server never serves. "signed other bytes" serves the real
        // feed next to a valid signature over a 2.4.2 variant, so the signature is genuine but
        // does not match.
        var url = mode switch
        {
            "ftp" => "ftp://127.0.0.1/update.json",
            "absent" => new Uri(server.BaseAddress, "update.json").ToString(),
            "signed other bytes" => Publish(server, json, key, signed: FeedJson.Replace("2.4.1", "2.4.2")),
            _ => server.Serve("update.json", json).ToString(),
        };
        // "unsigned" also contains "signed", so it gets a trusted key with no signature served.
        // The remaining modes pass no trust list and reach parsing without any signature.
        var client = new UpdateClient(http, mode.Contains("signed") ? Trusting(key) : null);

        var refused = await Assert.ThrowsAsync<UpdateFeedException>(() => client.GetFeedAsync(url));

        Assert.Contains(reason, refused.Reason);
    }

    /// <summary>
    /// One row has a foreign product name and the other has version 2.4.2, which differs from the
    /// announced 2.4.1. Either must be refused.
    /// </summary>
    [Theory]
    [InlineData("Other", "2.4.1")]
    [InlineData(Branding.AppName, "2.4.2")]
    public async Task FolderUpdateInstaller_refuses_a_package_holding_another_launcher(string product, string version)
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var exe = folder.Combine("EvsaNex", Branding.ExeFileName);
        var zip = Package(Launcher(version, product));
        var feed = Feed(server.Serve("p.zip", zip), zip, Convert.ToHexStringLower(SHA256.HashData(zip)));

        await Assert.ThrowsAsync<ModVerificationException>(() =>
            new FolderUpdateInstaller(new VerifiedDownloader(http), folder.Combine("downloads")).DownloadAsync(feed, exe, null, CancellationToken.None));

        // Only the downloads folder remains. Nothing was staged and no launcher folder was created
        // beside the exe path, which never existed.
        Assert.Equal(["downloads"], Directory.GetFileSystemEntries(folder.Path).Select(Path.GetFileName));
    }

    /// <summary>
    /// With no marker the folder is not recognised. desktop.ini and a leftover .old file are
    /// tolerated, while notes.txt is named in the refusal. A marker listing only an empty entry
    /// does not count.
    /// </summary>
    [Theory]
    [InlineData(null, null, "ce dossier n'est pas un dossier du lanceur")]
    [InlineData(Marker, "desktop.ini", null)]
    [InlineData(Marker, "EvsaNex.App.exe.old", null)]
    [InlineData(Marker, "notes.txt", "le dossier du lanceur contient aussi d'autres fichiers (notes.txt) : déplace-les ailleurs")]
    [InlineData("{\"entries\":[\"\"]}", null, "ce dossier n'est pas un dossier du lanceur")]
    public void FolderUpdateInstaller_swaps_only_a_folder_that_holds_the_package_alone(string? marker, string? extra, string? reason)
    {
        using var folder = new TempFolder();
        folder.Write("EvsaNex/" + Branding.ExeFileName, "exe");
        if (marker is not null) folder.Write("EvsaNex/" + LauncherPackage.MarkerFileName, marker);
        if (extra is not null) folder.Write("EvsaNex/" + extra, "x");

        Assert.Equal(reason, FolderUpdateInstaller.RefusalReason(folder.Combine("EvsaNex")));
    }

    [Theory]
    [InlineData("2.4.1", "2.4.1.0", null, UpdateKind.None)]
    [InlineData("2.4.0", "2.4.1", null, UpdateKind.None)]
    [InlineData("2.4.1", "2.4.0", null, UpdateKind.Optional)]
    [InlineData("2.4.1.5", "2.4.1", null, UpdateKind.Optional)]
    [InlineData("2.4.1", "2.3.9", "2.4.0", UpdateKind.Required)]
    [InlineData("2.4.1", "2.4.0.0", "2.4.0", UpdateKind.Optional)]
    public void UpdateFeedParser_Evaluate_compares_releases_as_three_parts(string offered, string running, string? minimum, UpdateKind kind)
    {
        // The feed is built directly rather than parsed, so the http URL and the size 1 only fill
        // the record.
        var feed = new UpdateFeed(Version.Parse(offered), new Uri("http://127.0.0.1/x"), 1, "") { MinimumVersion = minimum is null ? null : Version.Parse(minimum) };

        Assert.Equal(kind, UpdateFeedParser.Evaluate(feed, Version.Parse(running)));
    }

    /// <summary>
    /// Accepted: a leading "v", surrounding spaces, two parts padded to three, and a zero fourth
    /// part dropped, while a non-zero fourth part is kept. Rejected: one part, five parts, a
    /// suffix, a negative part and null.
    /// </summary>
    [Theory]
    [InlineData("v2.4.1", "2.4.1")]
    [InlineData(" 2.4 ", "2.4.0")]
    [InlineData("2.4.1.0", "2.4.1")]
    [InlineData("2.4.1.7", "2.4.1.7")]
    [InlineData("2", null)]
    [InlineData("2.4.1.0.1", null)]
    [InlineData("2.4.1-beta", null)]
    [InlineData("2.-4.1", null)]
    [InlineData(null, null)]
    public void UpdateFeedParser_reads_only_plain_versions(string? raw, string? expected)
    {
        var parsed = UpdateFeedParser.TryParseVersion(raw, out var version);

        Assert.Equal(expected is not null, parsed);
        Assert.Equal(expected, version?.ToString());
    }

    /// <summary>
    /// The variant rows cover a flipped content byte, a junk first line followed by the real
    /// signature, eight junk lines, and a key truncated to 40 base64 characters. The purpose rows
    /// cover a matching purpose, no purpose on either side, an unprefixed signature under an Update
    /// list, and a Manifest list facing an Update signature.
    /// </summary>
    [Theory]
    [InlineData(SigningPurpose.Update, SigningPurpose.Update, "signed", true)]
    [InlineData(null, null, "signed", true)]
    [InlineData(SigningPurpose.Update, null, "signed", false)]
    [InlineData(SigningPurpose.Manifest, SigningPurpose.Update, "signed", false)]
    [InlineData(SigningPurpose.Update, SigningPurpose.Update, "tampered", false)]
    [InlineData(SigningPurpose.Update, SigningPurpose.Update, "rollover", true)]
    [InlineData(SigningPurpose.Update, SigningPurpose.Update, "too many lines", false)]
    [InlineData(null, null, "rollover", false)]
    [InlineData(SigningPurpose.Update, SigningPurpose.Update, "short key", false)]
    public void TrustedSignatures_trusts_only_a_signature_of_its_key_over_its_purpose(SigningPurpose? trusted, SigningPurpose? signedFor, string variant, bool expected)
    {
        var seed = RandomNumberGenerator.GetBytes(32);
        var key = new Ed25519PrivateKeyParameters(seed);
        var content = Encoding.UTF8.GetBytes("{\"version\":\"2.4.1\"}");
        // With a purpose, the signed message is the ASCII domain string followed by the content.
        // Without one, the raw content is signed.
        var message = signedFor is { } purpose ? [.. Encoding.ASCII.GetBytes(TrustedSignatures.Domain(purpose)), .. content] : content;
        var signature = Convert.ToBase64String(BouncySign(key, message));
        var publicKey = Convert.ToBase64String(key.GeneratePublicKey().GetEncoded());
        var list = new TrustedSignatures([variant == "short key" ? publicKey[..40] : publicKey], trusted);

        var text = variant switch
        {
            "rollover" => "bm90IGEgc2lnbmF0dXJl\r\n" + signature + "\r\n",
            "too many lines" => string.Concat(Enumerable.Repeat("AAAA\n", 8)) + signature,
            _ => signature,
        };
        // This flips the second-to-last byte, the closing quote 0x22, into 0x23. It happens after
        // signing, so the signature still covers the original bytes.
        if (variant == "tampered") content[^2] ^= 1;

        Assert.Equal(expected, list.IsSignedByTrustedKey(content, text));
    }

    [Fact]
    public async Task UpdateInstaller_stages_the_verified_program_from_the_server_swaps_it_in_and_sweeps_once_it_came_up()
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var exe = folder.Write(Branding.ExeFileName, Launcher("2.3.0"));
        // A foreign .old file must survive cleanup because it does not belong to this launcher.
        folder.Write("Autre.exe.old", "");
        var release = Launcher("2.4.1");
        var sha256 = Convert.ToHexStringLower(SHA256.HashData(release));
        var feed = new UpdateFeed(Release, server.Serve(Branding.ExeFileName, release), release.Length, sha256);
        var installer = new UpdateInstaller(new VerifiedDownloader(http), SiteMirror.BuildMirror);

        Assert.True(UpdateInstaller.CanWriteBeside(exe));
        var staged = await installer.DownloadAsync(feed, exe, null, CancellationToken.None);

        Assert.Equal(UpdateInstaller.StagedPath(exe), staged);
        Assert.Equal(release, File.ReadAllBytes(staged));
        // Verification accepts the hash in upper case. The all-zero hash must throw instead.
        using (UpdateInstaller.OpenVerified(staged, sha256.ToUpperInvariant())) { }
        Assert.Throws<ModVerificationException>(() => UpdateInstaller.OpenVerified(staged, new string('0', 64)));
        // A launcher already carrying the brand name is installed in place.
        Assert.Equal(exe, UpdateInstaller.InstalledPath(exe));
        UpdateInstaller.Apply(staged, exe, exe);

        Assert.Equal(release, File.ReadAllBytes(exe));
        // The healthy mark is tied to the number passed in, so after marking 4242, the number 4243
        // still reads as not healthy.
        Assert.False(UpdateInstaller.IsMarkedHealthy(exe, 4242));
        UpdateInstaller.MarkHealthy(exe, 4242);
        Assert.Equal((true, false), (UpdateInstaller.IsMarkedHealthy(exe, 4242), UpdateInstaller.IsMarkedHealthy(exe, 4243)));
        // With keepRollback, only the staged file is removed and the .old copy stays. A plain
        // CleanUp then removes the .old copy.
        Assert.Equal([staged], UpdateInstaller.CleanUp(exe, keepRollback: true));
        Assert.Equal([exe + UpdateInstaller.OldSuffix], UpdateInstaller.CleanUp(exe));
        // Left behind: the foreign .old file, the new launcher and its healthy marker.
        Assert.Equal("Autre.exe.old EvsaNex.App.exe EvsaNex.App.exe.healthy", Files(folder.Path));
    }

    /// <summary>
    /// Rows: one extra announced byte fails on size even with the right hash; the right size with
    /// the hash of the bytes plus a zero fails on hash. A zip header or a single "M" with a
    /// matching hash is still refused as WrongHash, because it is not a launcher.
    /// </summary>
    [Theory]
    [InlineData("launcher", 1, true, ModVerificationFailure.WrongSize)]
    [InlineData("launcher", 0, false, ModVerificationFailure.WrongHash)]
    [InlineData("PK\u0003\u0004 archive", 0, true, ModVerificationFailure.WrongHash)]
    [InlineData("M", 0, true, ModVerificationFailure.WrongHash)]
    public async Task UpdateInstaller_refuses_a_download_that_is_not_the_announced_program(string served, int extraBytes, bool rightHash, ModVerificationFailure failure)
    {
        using var folder = new TempFolder();
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var exe = folder.Write(Branding.ExeFileName, "exe");
        var bytes = served == "launcher" ? Launcher("2.4.1") : Encoding.ASCII.GetBytes(served);
        var feed = new UpdateFeed(Release, server.Serve("new.exe", bytes), bytes.Length + extraBytes,
            Convert.ToHexStringLower(SHA256.HashData(rightHash ? bytes : [.. bytes, 0])));

        var refused = await Assert.ThrowsAsync<ModVerificationException>(() =>
            new UpdateInstaller(new VerifiedDownloader(http)).DownloadAsync(feed, exe, null, CancellationToken.None));

        Assert.Equal(failure, refused.Failure);
        // After any refusal, only the original exe remains in the folder.
        Assert.Equal(Branding.ExeFileName, Files(folder.Path));
    }

    /// <summary>
    /// The running launcher was renamed Lanceur.exe. The brand name is reused when it is absent or
    /// held by this product, and kept as Lanceur.exe when another product holds it.
    /// </summary>
    [Theory]
    [InlineData("none", "EvsaNex.App.exe", "EvsaNex.App.exe EvsaNex.App.exe.old Lanceur.update.exe")]
    [InlineData(Branding.AppName, "EvsaNex.App.exe", "EvsaNex.App.exe EvsaNex.App.exe.old Lanceur.update.exe")]
    [InlineData("Other", "Lanceur.exe", "EvsaNex.App.exe Lanceur.exe Lanceur.exe.old Lanceur.update.exe")]
    public void A_renamed_launcher_is_swapped_in_under_the_brand_name_unless_another_program_holds_it(string holder, string installedName, string afterSwap)
    {
        using var folder = new TempFolder();
        var previous = Launcher("2.3.0");
        var running = folder.Write("Lanceur.exe", previous);
        // The staged name is derived from the running file, giving Lanceur.update.exe here.
        var staged = folder.Write(Path.GetFileName(UpdateInstaller.StagedPath(running)), Launcher("2.4.1"));
        var brand = folder.Combine(Branding.ExeFileName);
        if (holder != "none") File.WriteAllBytes(brand, Launcher("2.2.0", holder));
        var before = Files(folder.Path);

        var installed = UpdateInstaller.InstalledPath(running);

        Assert.Equal(installedName, Path.GetFileName(installed));
        // Forcing the swap onto a name held by another product throws and leaves every file as it
        // was.
        if (holder == "Other") Assert.Throws<IOException>(() => UpdateInstaller.Apply(staged, brand, running));
        Assert.Equal(before, Files(folder.Path));
        UpdateInstaller.Apply(staged, installed, running);
        Assert.Equal(afterSwap, Files(folder.Path));
        // A stale failed copy is placed first, so Rollback must overwrite it with the bytes that
        // failed.
        File.WriteAllText(installed + UpdateInstaller.FailedSuffix, "earlier");
        Assert.True(UpdateInstaller.Rollback(installed, running));
        Assert.Equal(File.ReadAllBytes(staged), File.ReadAllBytes(installed + UpdateInstaller.FailedSuffix));
        // Rollback restores the previous launcher under the running name. A second call finds
        // nothing to undo and returns false.
        Assert.Equal(previous, File.ReadAllBytes(running));
        Assert.False(UpdateInstaller.Rollback(installed, running));
    }

    /// <summary>
    /// Names are sorted ordinally and joined with spaces, so folder contents compare as one
    /// deterministic string.
    /// </summary>
    private static string Files(string folder) =>
        string.Join(' ', Directory.GetFiles(folder).Select(Path.GetFileName).Order(StringComparer.Ordinal));

    /// <summary>
    /// The baseline valid feed: 64 'a' characters as hash, size 10 and no zip. The theory
    /// substitutions target exact substrings of it.
    /// </summary>
    private static readonly string FeedJson =
        "{\"version\":\"2.4.1\",\"url\":\"https://127.0.0.1/a.exe\",\"sizeBytes\":10,\"sha256\":\"" + new string('a', 64) +
        "\",\"notes\":\"Corrections\",\"minimumVersion\":\"2.0\",\"zip\":null}";

    private static TrustedSignatures Trusting(Ed25519PrivateKeyParameters key) =>
        new([Convert.ToBase64String(key.GeneratePublicKey().GetEncoded())], SigningPurpose.Update, isFromBuild: true);

    /// <summary>Serves the feed and the update signature of <paramref name="signed"/> (the feed itself unless given) beside it.</summary>
    private static string Publish(LoopbackHttpServer server, string json, Ed25519PrivateKeyParameters key, string? signed = null)
    {
        // The signature is base64 text over the Update domain followed by the UTF-8 bytes of
        // signed, or of the feed when signed is null. The feed URL is returned.
        server.Serve("update.json" + TrustedSignatures.PurposeSuffix, Convert.ToBase64String(BouncySign(key,
            [.. Encoding.ASCII.GetBytes(TrustedSignatures.Domain(SigningPurpose.Update)), .. Encoding.UTF8.GetBytes(signed ?? json)])));
        return server.Serve("update.json", json).ToString();
    }

    /// <summary>
    /// Lists exactly the two entries a package holds: the launcher and this marker.
    /// </summary>
    private const string Marker = "{\"entries\":[\"EvsaNex.App.exe\",\"EvsaNex.package.json\"]}";

    /// <summary>
    /// The exe fields reuse the zip URL with size 1. Only the zip package drives
    /// FolderUpdateInstaller here.
    /// </summary>
    private static UpdateFeed Feed(Uri url, byte[] zip, string sha256) =>
        new(Release, url, 1, "") { Zip = new UpdateFeed.Package(url, zip.Length, sha256) };

    /// <summary>
    /// Signs with BouncyCastle rather than the code under test, so the signatures are produced
    /// independently of what verifies them.
    /// </summary>
    private static byte[] BouncySign(Ed25519PrivateKeyParameters key, byte[] message)
    {
        var signer = new Ed25519Signer();
        signer.Init(true, key);
        signer.BlockUpdate(message, 0, message.Length);
        return signer.GenerateSignature();
    }

    private static byte[] Package(byte[] launcher)
    {
        using var stream = new MemoryStream();
        // leaveOpen keeps the stream alive after the archive is disposed. Disposing writes the
        // central directory, which must happen before ToArray or the zip is incomplete.
        using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
        {
            using (var entry = archive.CreateEntry(Branding.ExeFileName).Open()) entry.Write(launcher);
            using (var entry = archive.CreateEntry(LauncherPackage.MarkerFileName).Open()) entry.Write(Encoding.UTF8.GetBytes(Marker));
        }
        return stream.ToArray();
    }

    // A managed assembly whose version information names it the way a published launcher does.
    private static byte[] Launcher(string version, string product = Branding.AppName)
    {
        // The assembly targets the running core library. Product, company and informational
        // version are the attributes the installers read back.
        var assembly = new PersistedAssemblyBuilder(new AssemblyName("EvsaNex.App"), typeof(object).Assembly);
        foreach (var (attribute, value) in new[]
                 {
                     (typeof(AssemblyProductAttribute), product),
                     (typeof(AssemblyCompanyAttribute), Branding.Name),
                     (typeof(AssemblyInformationalVersionAttribute), version),
                 })
            assembly.SetCustomAttribute(new CustomAttributeBuilder(attribute.GetConstructor([typeof(string)])!, [value]));
        // One module and one type are created before Save writes the image to memory.
        assembly.DefineDynamicModule("EvsaNex.App").DefineType("Program").CreateType();
        using var stream = new MemoryStream();
        assembly.Save(stream);
        return stream.ToArray();
    }
}
