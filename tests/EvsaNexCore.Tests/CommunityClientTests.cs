/*
 * Tests the community API client, the Steam sign-in hand-off and the signed community content
 * client against a LoopbackHttpServer. The server answers with whatever status and body its Answer
 * delegate gives for the method and path, and it records each request with its body and
 * Authorization header. SignedInAsync gets a client to the signed-in state and clears those
 * records, so each test sees only the requests it causes. The cases cover session renewal,
 * retries, response size caps, offline detection, journal reports split into parts, and signature
 * pinning.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using EvsaNex.Core.Api;
using EvsaNex.Core.Community;
using EvsaNex.Core.Signing;
using EvsaNex.Core.Steam;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class CommunityClientTests
{
    /// <summary>
    /// A fixed challenge state that the server returns and the hand-off then checks against.
    /// </summary>
    private const string State = "0123456789abcdef0123456789abcdef";
    private const string ClaimedId = "https://steamcommunity.com/openid/id/76561198000000042";

    private const string Permit = """{"points":0,"maxPoints":15,"suspended":false,"onRecord":[]}""";

    /// <summary>
    /// The /v1/me body; the permit block is shared with the journal answers.
    /// </summary>
    private const string Me = $$"""
        {"steamId":"76561198000000042","publicId":"p-42","displayName":"Zoé","sharing":true,"role":"user","banned":false,
         "permit":{{Permit}},"week":null,"company":null,"invitations":[]}
        """;

    /// <summary>
    /// Returns an ISO 8601 round-trip timestamp the given number of minutes from now, so expiry
    /// times stay in the future while the tests run.
    /// </summary>
    private static string Later(double minutes) =>
        DateTimeOffset.UtcNow.AddMinutes(minutes).ToString("O", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a sign-in answer whose session expires after `minutesLeft` and whose install token
    /// lasts thirty days; the token values let tests tell which answer was used.
    /// </summary>
    private static string Session(string token, double minutesLeft, string install = "i1") => $$"""
        {"steamId":"76561198000000042","publicId":"p-42","displayName":"Zoé","role":"user","sessionToken":"{{token}}",
         "sessionExpiresAt":"{{Later(minutesLeft)}}","installToken":"{{install}}","installTokenExpiresAt":"{{Later(60 * 24 * 30)}}"}
        """;

    /// <summary>
    /// Each call gets a fresh timestamp because this is a property.
    /// </summary>
    private static string Status => $$"""{"generatedAt":"{{Later(0)}}","pollSeconds":30,"servers":[]}""";

    [Fact]
    public async Task CommunityApiClient_signs_in_through_the_Steam_hand_off_and_reads_the_account_with_its_session()
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        // Challenge and Steam sign-in are unauthenticated, and /v1/me needs the session; any other
        // path gets the server's default answer.
        server.Answer = request => (request.Method, request.Path) switch
        {
            ("POST", "/v1/auth/challenge") => (200, $$"""{"state":"{{State}}","expiresAt":"{{Later(10)}}"}"""),
            ("POST", "/v1/auth/steam") => (200, Session("s1", 60)),
            ("GET", "/v1/me") => (200, Me),
            _ => null,
        };
        var client = new CommunityApiClient(http, server.BaseAddress, new CommunityClientOptions { Client = "EvsaNex/1.2.3" });
        var changes = new List<CommunitySession?>();
        client.SessionChanged += changes.Add;

        var challenge = await client.StartSignInAsync(CancellationToken.None);
        // The hand-off gives SteamSignIn the challenge state and a callback that sends the OpenID
        // fields to the community API.
        var handOff = new SignInHandOff(challenge.Value!.State, (values, token) => client.CompleteSignInAsync(values, token));
        Task? browser = null;
        // The open-browser delegate starts the simulated browser reply and returns true to say a
        // browser was opened.
        var steamId = await new SteamSignIn(http, TimeProvider.System).RunAsync(
            login => { browser = AnswerAsSteamAsync(http, login); return true; },
            ok => ok ? "ok" : "refusé", TimeSpan.FromSeconds(20), CancellationToken.None, handOff: handOff);
        // The browser task is awaited so its request to the loopback listener has finished before
        // the assertions run.
        await browser!;
        var me = await client.GetMeAsync();

        Assert.Equal(76561198000000042UL, steamId);
        Assert.Equal("s1", Assert.Single(changes)!.SessionToken);
        Assert.True(me.IsOk);
        Assert.Equal(("p-42", "Zoé"), (me.Value!.PublicId, me.Value.DisplayName));
        var sent = JsonDocument.Parse(server.Received.Single(request => request.Path == "/v1/auth/steam").Body).RootElement;
        Assert.Equal("EvsaNex/1.2.3", sent.GetProperty("client").GetString());
        Assert.Equal(ClaimedId, sent.GetProperty("assertion").GetProperty("openid.claimed_id").GetString());
        // Only the /v1/me request carries the bearer token, which shows that sign-in calls are
        // sent without one.
        Assert.Equal([null, null, "Bearer s1"], server.Received.Select(request => request.Authorization));
    }

    /// <summary>Plays the browser coming back from Steam to the sign-in's loopback address.</summary>
    private static async Task AnswerAsSteamAsync(HttpClient http, Uri login)
    {
        // The return address comes from the login URL, so the reply reaches the listener
        // SteamSignIn opened.
        var returnTo = SteamSignIn.ReadQuery(login)["openid.return_to"];
        var fields = new Dictionary<string, string>
        {
            ["openid.ns"] = "http://specs.openid.net/auth/2.0",
            ["openid.mode"] = "id_res",
            ["openid.op_endpoint"] = SteamOpenId.Endpoint,
            ["openid.claimed_id"] = ClaimedId,
            ["openid.identity"] = ClaimedId,
            ["openid.return_to"] = returnTo,
            ["openid.response_nonce"] = DateTimeOffset.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture) + "x1",
            ["openid.signed"] = "signed,op_endpoint,claimed_id,identity,return_to,response_nonce",
            ["openid.sig"] = "c2ln",
        };
        // Each value is escaped because URLs and the nonce hold reserved characters.
        var query = string.Join("&", fields.Select(field => field.Key + "=" + Uri.EscapeDataString(field.Value)));
        // Joined with "&" because the return address already carries its own query.
        await http.GetStringAsync(returnTo + "&" + query);
    }

    /// <summary>
    /// Signs in through CompleteSignInAsync with empty OpenID values, since the server answers the
    /// Steam route itself. `answer` serves every other path.
    /// </summary>
    private static async Task<CommunityApiClient> SignedInAsync(LoopbackHttpServer server, HttpClient http,
        Func<LoopbackHttpServer.Request, (int, string)?> answer, double minutesLeft = 60, CommunityClientOptions? options = null)
    {
        server.Answer = request => request.Path == "/v1/auth/steam" ? (200, Session("s1", minutesLeft)) : answer(request);
        var client = new CommunityApiClient(http, server.BaseAddress, options);
        await client.CompleteSignInAsync(new Dictionary<string, string>());
        // Both records are cleared so the sign-in request doesn't show up in the test's
        // assertions.
        server.Received.Clear();
        server.Requests.Clear();
        return client;
    }

    /// <summary>
    /// The first /v1/me is refused with 401, so the client renews once and asks again. The renewed
    /// session is kept only when the second request is accepted. When the renewal itself is
    /// refused, the client signs out without a second /v1/me.
    /// </summary>
    [Theory]
    [InlineData(200, true, CommunityOutcome.Ok, "s2")]
    [InlineData(200, false, CommunityOutcome.SignedOut, null)]
    [InlineData(401, false, CommunityOutcome.SignedOut, null)]
    public async Task CommunityApiClient_renews_a_refused_session_once_then_drops_it(
        int refreshStatus, bool renewedAccepted, CommunityOutcome outcome, string? session)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var client = await SignedInAsync(server, http, request => request.Path switch
        {
            "/v1/auth/refresh" => (refreshStatus, refreshStatus == 200 ? Session("s2", 60) : """{"error":"install_token_revoked"}"""),
            "/v1/me" => request.Authorization == "Bearer s2" && renewedAccepted ? (200, Me) : (401, """{"error":"session_expired"}"""),
            _ => null,
        });
        var changes = new List<CommunitySession?>();
        client.SessionChanged += changes.Add;

        var me = await client.GetMeAsync();

        Assert.Equal(outcome, me.Outcome);
        Assert.Equal(session, client.Session?.SessionToken);
        Assert.Equal(session, changes.Last()?.SessionToken);
        // The second recorded request is the renewal, and it sends the install token from the
        // first sign-in.
        Assert.Equal("i1", JsonDocument.Parse(server.Received[1].Body).RootElement.GetProperty("installToken").GetString());
        Assert.Equal(refreshStatus == 200 ? ["/v1/me", "/v1/auth/refresh", "/v1/me"] : ["/v1/me", "/v1/auth/refresh"],
            server.Received.Select(request => request.Path));
    }

    /// <summary>
    /// With a two-minute margin, a session that has one minute left is renewed before the request,
    /// and one with ten minutes left is not.
    /// </summary>
    [Theory]
    [InlineData(1, true)]
    [InlineData(10, false)]
    public async Task CommunityApiClient_renews_the_session_within_the_refresh_margin_of_its_expiry(double minutesLeft, bool renewed)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var client = await SignedInAsync(server, http, request => request.Path switch
        {
            "/v1/auth/refresh" => (200, Session("s2", 60)),
            "/v1/me" => (200, Me),
            _ => null,
        }, minutesLeft, new CommunityClientOptions { RefreshMargin = TimeSpan.FromMinutes(2) });

        await client.GetMeAsync();

        Assert.Equal(renewed, server.Requests.Contains("/v1/auth/refresh"));
        Assert.Equal(renewed ? "Bearer s2" : "Bearer s1", server.Received.Last().Authorization);
    }

    [Fact]
    public async Task CommunityApiClient_renews_a_restored_install_token_first_and_asks_nothing_without_a_session()
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        server.Answer = request => request.Path switch
        {
            "/v1/auth/refresh" => (200, Session("s9", 60, install: "i9")),
            "/v1/me" => (200, Me),
            _ => null,
        };
        var client = new CommunityApiClient(http, server.BaseAddress);

        // Without any session, the call answers SignedOut without sending a request, as the
        // request list later shows.
        var signedOut = await client.GetMeAsync();
        // Restoring only a Steam id and an install token makes the next call renew first.
        client.Restore("76561198000000042", "i9");
        var me = await client.GetMeAsync();

        Assert.Equal(CommunityOutcome.SignedOut, signedOut.Outcome);
        Assert.True(me.IsOk);
        Assert.Equal(["/v1/auth/refresh", "/v1/me"], server.Requests);
        Assert.Contains("\"i9\"", server.Received[0].Body);
        Assert.Equal("Bearer s9", server.Received[1].Authorization);
    }

    /// <summary>
    /// MaxAttempts is 3. A 503 that fails twice succeeds on the third request. A 500 that keeps
    /// failing stops after three requests and keeps the server's error code. 429 and 403 are not
    /// retried.
    /// </summary>
    [Theory]
    [InlineData(503, 2, CommunityOutcome.Ok, 3, null)]
    [InlineData(500, 9, CommunityOutcome.ServerError, 3, "busy")]
    [InlineData(429, 9, CommunityOutcome.TooFast, 1, "busy")]
    [InlineData(403, 9, CommunityOutcome.Refused, 1, "busy")]
    public async Task CommunityApiClient_tries_again_after_a_5xx_only_up_to_MaxAttempts(
        int status, int failures, CommunityOutcome outcome, int requests, string? errorCode)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var asked = 0;
        // `asked` counts every request, so the first `failures` requests fail and the rest
        // succeed.
        server.Answer = _ => ++asked <= failures ? (status, """{"error":"busy"}""") : (200, Status);
        var client = new CommunityApiClient(http, server.BaseAddress,
            new CommunityClientOptions { MaxAttempts = 3, RetryBaseDelay = TimeSpan.FromMilliseconds(1) });

        var answer = await client.GetStatusAsync();

        Assert.Equal((outcome, requests, errorCode), (answer.Outcome, server.Requests.Count, answer.ErrorCode));
    }

    /// <summary>
    /// MaxResponseBytes is 1000. A body padded by 2000 spaces goes over the cap, and a body that
    /// isn't JSON can't be parsed. Both end as ServerError after a single request, while no padding
    /// loads.
    /// </summary>
    [Theory]
    [InlineData(2000, CommunityOutcome.ServerError)]
    [InlineData(-1, CommunityOutcome.ServerError)]
    [InlineData(0, CommunityOutcome.Ok)]
    public async Task CommunityApiClient_refuses_an_answer_over_MaxResponseBytes_or_unreadable_without_trying_again(
        int padding, CommunityOutcome outcome)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        server.Answer = _ => (200, padding < 0 ? "{ pas du json" : Status.Replace("[]", "[]" + new string(' ', padding)));
        var client = new CommunityApiClient(http, server.BaseAddress, new CommunityClientOptions { MaxResponseBytes = 1000 });

        var answer = await client.GetStatusAsync();

        Assert.Equal((outcome, 1), (answer.Outcome, server.Requests.Count));
    }

    [Fact]
    public async Task CommunityApiClient_answers_Offline_when_nothing_listens()
    {
        using var http = new HttpClient();
        // FreeTcpPort gives a port with no listener, so each connection attempt fails.
        var client = new CommunityApiClient(http, new Uri($"http://127.0.0.1:{LoopbackHttpServer.FreeTcpPort()}/"),
            new CommunityClientOptions { MaxAttempts = 2, RetryBaseDelay = TimeSpan.Zero });

        var answer = await client.GetStatusAsync();

        Assert.Equal((CommunityOutcome.Offline, null), (answer.Outcome, answer.Value));
    }

    /// <summary>
    /// A 403 from the API becomes RejectedBySteam and a 503 becomes Network; either way the
    /// exception reaches the hand-off and the client stays signed out.
    /// </summary>
    [Theory]
    [InlineData(403, SteamSignInFailure.RejectedBySteam)]
    [InlineData(503, SteamSignInFailure.Network)]
    public async Task CommunityApiClient_throws_a_refused_sign_in_to_the_Steam_hand_off(int status, SteamSignInFailure failure)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        server.Answer = _ => (status, """{"error":"steam_assertion_refused"}""");
        var client = new CommunityApiClient(http, server.BaseAddress, new CommunityClientOptions { RetryBaseDelay = TimeSpan.Zero });

        var refused = await Assert.ThrowsAsync<SteamSignInException>(() => client.CompleteSignInAsync(new Dictionary<string, string>()));

        Assert.Equal(failure, refused.Failure);
        Assert.False(client.IsSignedIn);
    }

    [Fact]
    public async Task CommunityApiClient_sends_a_long_journal_report_in_parts_under_the_API_caps_and_adds_up_their_counts()
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        // The server echoes the counts it received and always says one item was refused, so the
        // client's totals show whether it adds up its parts.
        var client = await SignedInAsync(server, http, request =>
        {
            var body = JsonDocument.Parse(request.Body).RootElement;
            return (200, $$"""
                {"deliveries":{{body.GetProperty("deliveries").GetArrayLength()}},"offences":{{body.GetProperty("offences").GetArrayLength()}},
                 "refused":1,"permit":{{Permit}} }
                """);
        }, options: new CommunityClientOptions { MaxDeliveriesPerReport = 2 });
        var at = DateTimeOffset.UtcNow;
        // Five deliveries with at most two per report must go out as three parts, while the single
        // offence is counted once.
        var report = new JournalReport(
            [.. Enumerable.Range(1, 5).Select(i => new DeliveryReport($"d{i}", at, "Bois", 9000, "Tulsa", "Dallas", 400, 12000, 0, 300, false))],
            [new OffenceReport("o1", at, "speeding", "104 km/h")]);

        var result = await client.ReportJournalAsync(report);

        // Refused adds up to 3 because each of the three parts reports one.
        Assert.Equal((5, 1, 3), (result.Value!.Deliveries, result.Value.Offences, result.Value.Refused));
        Assert.Equal([2, 2, 1], server.Received.Select(request =>
            JsonDocument.Parse(request.Body).RootElement.GetProperty("deliveries").GetArrayLength()));
        Assert.All(server.Received, request => Assert.Equal(("POST", "/v1/journal"), (request.Method, request.Path)));
    }

    [Theory]
    [InlineData(true, CommunityContentOutcome.Loaded)]
    [InlineData(false, CommunityContentOutcome.Refused)]
    public async Task CommunityContentClient_with_pinned_keys_refuses_content_signed_by_another_key(bool byPinnedKey, CommunityContentOutcome outcome)
    {
        using var server = new LoopbackHttpServer();
        using var http = new HttpClient();
        var (pinnedSeed, pinnedKey) = Ed25519.GenerateKeyPair();
        var (otherSeed, _) = Ed25519.GenerateKeyPair();
        var bytes = Encoding.UTF8.GetBytes("""{"schemaVersion":1,"revision":3,"streamers":[]}""");
        var address = server.Serve("contenu.json", bytes);
        // The signature is served beside the content at the same name plus SignatureSuffix, signed
        // by either the pinned seed or another one.
        server.Serve("contenu.json" + CommunityContentClient.SignatureSuffix, TrustedSignatures.CreateSignatureText(
            bytes, byPinnedKey ? pinnedSeed : otherSeed, SigningPurpose.CommunityContent));
        // Pinned as ForCommunityContent pins the keys a build carries.
        var client = new CommunityContentClient(http,
            new TrustedSignatures([Convert.ToBase64String(pinnedKey)], SigningPurpose.CommunityContent, isFromBuild: true));

        var result = await client.LoadAsync(address, 1, CancellationToken.None);

        Assert.Equal(outcome, result.Outcome);
        // Content signed by another key is refused as a whole, so no revision comes through.
        Assert.Equal(byPinnedKey ? 3 : null, result.Content?.Revision);
    }

    [Fact]
    public void Community_content_with_a_revision_that_is_not_a_number_is_refused_with_a_reason()
    {
        // A revision written as a JSON string is not read as a number, so the parser returns no
        // content and gives the reason.
        var (content, reason) = CommunityContentParser.Parse(
            Encoding.UTF8.GetBytes("""{"schemaVersion":1,"revision":"3","streamers":[]}"""), isSigned: false);

        Assert.Null(content);
        Assert.Equal("revision missing or below 1", reason);
    }
}
