using EvsaNex.Core.A2S;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Api;

/// <summary>
/// The live server panel reads the shadow backend first: one GET returns the whole
/// community. A server is queried directly only when the backend has no fresh
/// reading for it, and that direct query is the expensive one: a challenge round
/// per server, on the client's own network.
/// </summary>
public sealed class ServerStatusProvider
{
    private readonly ApiStatusClient api;
    private readonly ServerStatusService direct;

    public ServerStatusProvider(ApiStatusClient api, ServerStatusService direct)
    {
        this.api = api;
        this.direct = direct;
    }

    /// <summary>One in, one out, in manifest order. <paramref name="fromApi"/> is null
    /// whenever the shadow backend was not there to ask — this removes a request, it
    /// does not remove the fact that a server can still be asked about directly.</summary>
    public async Task<IReadOnlyList<ServerReading>> QueryAsync(
        CommunityManifest manifest,
        ApiStatus? fromApi,
        CancellationToken cancellation)
    {
        // Task.WhenAll starts every entry at once and returns results in input order, so the list
        // lines up with manifest.Servers even when replies arrive out of order. One failing direct
        // query faults the whole call.
        var readings = await Task.WhenAll(manifest.Servers.Select(entry => ReadAsync(manifest, entry, fromApi, cancellation)))
            .ConfigureAwait(false);
        return readings;
    }

    /// <summary>Asks the API for this community first. A backend that says nothing is
    /// read as nothing there — not as a reason to give up on the servers themselves.</summary>
    public async Task<IReadOnlyList<ServerReading>> QueryAsync(CommunityManifest manifest, CancellationToken cancellation)
    {
        // Stays null when the manifest has no API URL or the backend is unavailable; every entry
        // then falls through to a direct query.
        ApiStatus? fromApi = null;
        var url = manifest.ApiUrl;
        if (url is not null)
        {
            try
            {
                fromApi = await api.GetAsync(url, cancellation).ConfigureAwait(false);
            }
            catch (ApiUnavailableException)
            {
                // Only ApiUnavailableException is absorbed here. Cancellation and any other
                // exception still propagate to the caller.
                fromApi = null;
            }
        }
        return await QueryAsync(manifest, fromApi, cancellation).ConfigureAwait(false);
    }

    private async Task<ServerReading> ReadAsync(CommunityManifest manifest, ServerEntry entry, ApiStatus? fromApi, CancellationToken cancellation)
    {
        var known = Find(manifest, entry, fromApi);
        // fromApi cannot be null here, because Find returns null whenever fromApi is null.
        if (known is not null && ApiMapping.IsFresh(fromApi!, known))
        {
            return new ServerReading(
                entry,
                ApiMapping.ToServerStatus(known),
                known.History.Select(static sample => sample.Players).ToList(),
                known.CheckedAt,
                known.Id);
        }

        // Not known to the API, or known but not checked recently: ask it, keep its name.
        var status = await direct.QueryAsync(entry, cancellation).ConfigureAwait(false);
        // A fresh direct reading has no backend history or check time, but the backend id is kept
        // so the entry can still be linked to it.
        return new ServerReading(entry, status, History: null, CheckedAt: null, ApiId: known?.Id);
    }

    /// <summary>The server that goes with a manifest entry.</summary>
    public static ApiServer? Find(CommunityManifest manifest, ServerEntry entry, ApiStatus? fromApi)
    {
        if (fromApi is null)
        {
            return null;
        }

        // Host and port: present even when this client cannot resolve the name,
        // which is exactly when the API's reading is most worth having.
        var match = entry.Host is null
            ? null
            : fromApi.Servers.FirstOrDefault(server =>
                server.QueryPort == entry.QueryPort &&
                string.Equals(server.Host, entry.Host, StringComparison.OrdinalIgnoreCase));
        // A host-and-port match always wins over the single-server fallback below.
        if (match is not null)
        {
            return match;
        }

        // A one-server manifest against a one-server answer: there is nothing left
        // to disagree about, and this keeps the match working when the two name the
        // same machine in two different ways that neither can parse on its own.
        //
        // Never with more than one, where "the only one" would be a guess.
        if (manifest.Servers.Count == 1 && fromApi.Servers.Count == 1)
        {
            // Applies only when both sides have exactly one server, whatever their hosts or ports
            // say.
            return fromApi.Servers[0];
        }

        return null;
    }
}
