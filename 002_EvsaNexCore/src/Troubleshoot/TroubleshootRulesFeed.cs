using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using EvsaNex.Core.IO;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// The online copy of the rules, told apart from the copy that ships with the program : the API gives
/// the launcher the text of the rules (<c>GET /v1/troubleshooting-rules</c>), a checked copy is kept in
/// the data folder, and the built-in rules run when neither is newer.
/// </summary>
/// <remarks>
/// The API is asked with a short timer and an ignorable failure, and nothing besides that one address
/// is reached — the places a rule may point come from <see cref="TroubleshootLinks"/>. The text is only
/// taken in once <c>TroubleshootRules.ParseDownloaded</c> read it.
/// </remarks>
public sealed class TroubleshootRulesFeed
{
    /// <summary>After this, the API is asked again anyway.</summary>
    public static readonly TimeSpan AskEvery = TimeSpan.FromMinutes(5);

    /// <summary>Time allowed for asking the API when the caller gives none.</summary>
    public static readonly TimeSpan DefaultTimeLimit = TimeSpan.FromSeconds(5);

    /// <summary>Address of the last version of the rules, near the address at the root of the API.</summary>
    public const string RelativeAddress = "v1/troubleshooting-rules";

    /// <summary>What is asked of the API and kept.</summary>
    public const string CachedFile = "depannage-regles.json";

    /// <summary>The launcher the kept text was approved with.</summary>
    public const string StampFile = "depannage-regles.launcher.txt";

    private readonly HttpClient http;
    private readonly string? cacheFolder;
    private readonly TimeProvider clock;
    private readonly string? launcherVersion;
    private readonly TimeSpan? timeLimit;

    private readonly Lock _gate = new();
    private ResolvedRules? _last;
    private DateTimeOffset _askedAt = DateTimeOffset.MinValue;

    /// <param name="http">Shared client, or a replacement for tests.</param>
    /// <param name="cacheFolder">Data folder of the program, where the copy is kept, or none at all.</param>
    /// <param name="clock">Passed in so expiry is deterministic in tests.</param>
    /// <param name="launcherVersion">
    /// Program asking : a kept copy stamped by another launcher is set aside.
    /// </param>
    /// <param name="timeLimit">Time allowed for asking the API, <see cref="DefaultTimeLimit"/> when none.</param>
    public TroubleshootRulesFeed(
        HttpClient http,
        string? cacheFolder,
        TimeProvider clock,
        string? launcherVersion = null,
        TimeSpan? timeLimit = null)
    {
        this.http = http;
        this.cacheFolder = cacheFolder;
        this.clock = clock;
        this.launcherVersion = launcherVersion;
        this.timeLimit = timeLimit;
    }

    /// <summary>
    /// The text to apply for this launcher's diagnostic, asking the API at most about once per
    /// <see cref="AskEvery"/>, telling about the rules the API could not give without that speaking
    /// instead of the text (<see cref="ResolvedRules.Problem"/>).
    /// </summary>
    /// <remarks>
    /// The copy of the data folder is read first, then the API is asked; the newest version wins, and the
    /// built-in rules run when neither is newer.
    /// </remarks>
    public async Task<ResolvedRules> GetAsync(Uri? apiBase, CancellationToken cancellation)
    {
        // The cached answer is reused only while it is younger than AskEvery; Refresh sets
        // _askedAt to MinValue so the next call always falls through to the files and the API.
        lock (_gate)
            if (_last is not null && clock.GetUtcNow() - _askedAt < AskEvery)
                return _last;

        // The built-in rules are the floor: a kept or online copy replaces them only with a
        // strictly higher version, so an equal version never displaces what ships with the
        // program.
        var best = new ResolvedRules(TroubleshootRules.BuiltIn, RulesOrigin.BuiltIn, null);

        // Disk reading runs off the caller's thread; ReadKept swallows every failure except
        // OutOfMemoryException and returns null, so a broken copy falls back to the built-in
        // rules.
        var kept = await Task.Run(ReadKept).ConfigureAwait(false);
        if (kept is not null && kept.Version > best.Rules.Version)
            best = new ResolvedRules(kept, RulesOrigin.Kept, null);

        if (apiBase is not null)
        {
            // Two callers arriving while the cache is stale both ask the API, because the lock is
            // released between the check and the store; the last one to finish sets _last.
            var online = await AskAsync(apiBase, cancellation).ConfigureAwait(false);
            // Bytes are set whenever Rules is set, which is why the null-forgiving use below
            // holds.
            if (online.Rules is not null && online.Rules.Version > best.Rules.Version)
            {
                // The copy of the data folder is overwritten only after the text checked well, and
                // only when it is newer.
                await Task.Run(() => Keep(online.Bytes!)).ConfigureAwait(false);
                best = new ResolvedRules(online.Rules, RulesOrigin.Online, null);
            }
            else if (online.Problem is not null)
                best = best with { Problem = online.Problem };
        }

        // The time is taken after the request, so a slow answer still gives a full AskEvery before
        // the next request.
        lock (_gate)
        {
            _last = best;
            _askedAt = clock.GetUtcNow();
        }
        return best;
    }

    /// <summary>
    /// Asks the API again at the next call, whatever time has passed.
    /// </summary>
    public void Refresh()
    {
        lock (_gate)
            _askedAt = DateTimeOffset.MinValue;
    }

    /// <summary>
    /// The text of the last rules asked for (<c>GET /v1/troubleshooting-rules</c>), as the program's own
    /// check reads it, with the bytes received.
    /// </summary>
    /// <remarks>
    /// No Authorization header. <c>HttpCompletionOption.ResponseHeadersRead</c> so an answer bigger than
    /// the cap is refused from its declared length or cut at the cap, read through
    /// <c>IO.CappedReadStream</c>. A failure says why (<see cref="ResolvedRules.Problem"/>).
    /// </remarks>
    private async Task<(TroubleshootRules? Rules, byte[]? Bytes, string? Problem)> AskAsync(Uri apiBase, CancellationToken cancellation)
    {
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellation);
        // The linked source cancels on either the caller's token or the time limit; the filters
        // below tell the two apart.
        limit.CancelAfter(timeLimit ?? DefaultTimeLimit);

        try
        {
            using var response = await http.GetAsync(
                new Uri(apiBase, RelativeAddress),
                HttpCompletionOption.ResponseHeadersRead,
                limit.Token).ConfigureAwait(false);

            response.EnsureSuccessStatusCode();

            // A declared length over the cap is refused before reading; a missing or false length
            // is still bounded by CappedReadStream below.
            if (response.Content.Headers.ContentLength is > TroubleshootRulesGuard.MaxBytes)
                return (null, null, "the online rules are too large");

            await using var stream = new CappedReadStream(
                await response.Content.ReadAsStreamAsync(limit.Token).ConfigureAwait(false),
                TroubleshootRulesGuard.MaxBytes);

            using var memory = new MemoryStream();
            await stream.CopyToAsync(memory, limit.Token).ConfigureAwait(false);

            var bytes = memory.ToArray();
            // ParseDownloaded failing with InvalidDataException is reported with its message; any
            // other failure, including the time limit, gives the generic problem.
            return (TroubleshootRules.ParseDownloaded(Decode(bytes)), bytes, null);
        }
        catch (OperationCanceledException) when (cancellation.IsCancellationRequested)
        {
            throw;
        }
        catch (Exception failure) when (failure is not OutOfMemoryException)
        {
            return (null, null, failure is InvalidDataException
                ? $"the online rules were refused: {failure.Message}"
                : "the API did not give the rules");
        }
    }

    /// <summary>The copy kept in the data folder, null when there is none or it cannot be read.</summary>
    private TroubleshootRules? ReadKept()
    {
        if (cacheFolder is null)
            return null;

        try
        {
            var file = Path.Combine(cacheFolder, CachedFile);
            if (!File.Exists(file))
                return null;

            // A copy kept by another launcher is set aside.
            if (launcherVersion is not null && ReadStamp() != launcherVersion)
            {
                Forget();
                return null;
            }

            // The kept copy goes through the same strict reading as a download, so a file edited
            // on disk is refused rather than trusted.
            return TroubleshootRules.ParseDownloaded(Decode(File.ReadAllBytes(file)));
        }
        catch (Exception failure) when (failure is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>Keeps the text that checked well, with the program that takes it from now on.</summary>
    private void Keep(byte[] bytes)
    {
        if (cacheFolder is null)
            return;

        try
        {
            Directory.CreateDirectory(cacheFolder);
            // The rules are written before the stamp; if the stamp write fails, the next read
            // finds a stale or missing stamp and deletes the copy.
            AtomicFile.WriteAllBytes(Path.Combine(cacheFolder, CachedFile), bytes);

            if (launcherVersion is not null)
                AtomicFile.WriteAllBytes(Path.Combine(cacheFolder, StampFile), Encoding.UTF8.GetBytes(launcherVersion));
        }
        catch (Exception failure) when (failure is not OutOfMemoryException)
        {
            // Keeping a copy is best effort: the API is asked again later anyway.
        }
    }

    /// <summary>Version of the program the copy was kept with, in text.</summary>
    private string? ReadStamp()
    {
        var file = Path.Combine(cacheFolder!, StampFile);
        // Trim tolerates a trailing newline added when the stamp file is edited by hand.
        return File.Exists(file) ? Decode(File.ReadAllBytes(file)).Trim() : null;
    }

    /// <summary>Removes what a launcher with another version cannot take.</summary>
    private void Forget()
    {
        foreach (var name in new[] { CachedFile, StampFile })
            try { File.Delete(Path.Combine(cacheFolder!, name)); } catch (Exception failure) when (failure is IOException or UnauthorizedAccessException) { }
    }

    /// <summary>
    /// UTF-8 decoded without a leading byte order mark.
    /// </summary>
    private static string Decode(byte[] bytes)
        => new UTF8Encoding(false).GetString(bytes).TrimStart('\uFEFF');
}
