namespace EvsaNex.Core.Community;

/// <summary>
/// What one instant of the outside world says about the gate. Every input is a fact the
/// launcher fetches anyway; this record keeps <see cref="StartGate.Evaluate"/> a function of them.
/// </summary>
/// <param name="ApiReachable">True when the api answered, false when it did not. Null when the
/// gate could not find out.</param>
/// <param name="CheckingFor">How long the gate has been waiting for the player's access. Once
/// <see cref="StartGate.CheckingGrace"/> runs out with still no answer,
/// <see cref="StartGate.Evaluate"/> gives up on it and offers play — see
/// <see cref="StartGateState.OpenOffline"/>.</param>
/// <param name="SignInOutage">Our service was down while the player was trying to sign in
/// (<see cref="StartGate.IsOurSignInOutage"/>). Distinct from <paramref name="ApiReachable"/>.</param>
public sealed record StartGateFacts(
    bool HasCommunity,
    bool IsSignedIn,
    bool? ApiReachable,
    AccessView? Access,
    bool AccessFailed,
    TimeSpan CheckingFor,
    bool SignInOutage = false);

/// <summary>
/// Whether the player has passed the launcher sign-in gate: sign in to Steam, link a Discord
/// account, accept the terms.
///
/// It is a gate, but it is a soft one. When the API cannot be reached, when sign-in itself fails,
/// when access cannot be looked up, the launcher <b>offers to play</b> rather than locking the
/// player out. What blocks is a missing step the community itself would refuse:
///
/// <list type="bullet">
/// <item><see cref="StartGateStep.Steam"/>: the player has not signed in and nothing says the
/// service is down.</item>
/// <item><see cref="StartGateStep.Discord"/>: the player has signed in but has no Discord link.</item>
/// <item><see cref="StartGateStep.Terms"/>: the player has not agreed to the current terms, and
/// the required version is one this program knows the text of.</item>
/// <item><see cref="StartGateState.OpenNeedsUpdate"/>: the same step, but the required version is
/// newer than this program's text; it is not offered and play stays open.</item>
/// </list>
/// </summary>
/// <param name="State">The verdict.</param>
/// <param name="Step">The step the player is stopped at, when blocked.</param>
/// <param name="SteamDone">They had already signed in when this evaluation ran.</param>
/// <param name="DiscordDone">Their access shows a Discord link.</param>
/// <param name="TermsDone">Their access shows the current terms accepted.</param>
/// <param name="TermsChanged">They accepted an earlier version of the terms, which is no longer
/// current.</param>
public sealed record StartGate(
    StartGateState State,
    StartGateStep? Step,
    bool SteamDone,
    bool DiscordDone,
    bool TermsDone,
    bool TermsChanged)
{
    /// <summary>How long the gate waits for the player's access before offering play.</summary>
    public static readonly TimeSpan CheckingGrace = TimeSpan.FromSeconds(15);

    /// <summary>
    /// The gate for <paramref name="facts"/>. <paramref name="termsTextVersion"/> is the newest
    /// terms version this program can show; a newer required one is never offered.
    /// </summary>
    public static StartGate Evaluate(StartGateFacts facts, int termsTextVersion = 3)
    {
        // Without a community there is nothing to gate, so play is open and every step reads as
        // not done.
        if (!facts.HasCommunity)
            return new StartGate(StartGateState.Open, null, false, false, false, false);

        // Not signed in only blocks at the Steam step when nothing says the service is down. An
        // unknown reachability (null) still blocks, because only an explicit false counts as
        // unreachable.
        if (!facts.IsSignedIn)
        {
            return facts.ApiReachable == false || facts.SignInOutage
                ? new StartGate(StartGateState.OpenOffline, null, false, false, false, false)
                : new StartGate(StartGateState.Blocked, StartGateStep.Steam, false, false, false, false);
        }

        if (facts.AccessFailed)
        {
            // A failed access lookup offers play, but it still reports whatever the partial view
            // shows. A null view reads as no Discord link and no current terms.
            return new StartGate(StartGateState.OpenOffline, null, true,
                facts.Access?.Discord.Linked ?? false, TermsCurrent(facts.Access), false);
        }

        // No view and no failure means the answer is still on its way.
        if (facts.Access is not { } access)
        {
            // The comparison is inclusive. At exactly 15 seconds the gate stops showing Checking
            // and offers play.
            return facts.CheckingFor >= CheckingGrace
                ? new StartGate(StartGateState.OpenOffline, null, true, false, false, false)
                : new StartGate(StartGateState.Checking, null, true, false, false, false);
        }

        var discordLinked = access.Discord.Linked;
        var termsCurrent = TermsCurrent(access);
        // Terms changed only when something was accepted before. A player who never accepted (0)
        // is not current, but nothing changed for them either.
        var termsChanged = !termsCurrent && access.Terms.Accepted > 0;

        // Discord is checked before terms, so a player missing both is stopped at Discord first.
        // TermsDone still carries the real terms state.
        if (!discordLinked)
            return new StartGate(StartGateState.Blocked, StartGateStep.Discord, true, false, termsCurrent, termsChanged);

        if (!termsCurrent)
        {
            // A required version above the text this build carries cannot be shown. In that case
            // play stays open instead of blocking on terms the player cannot read. With the
            // default 3, a required 3 blocks and a required 4 stays open.
            return access.Terms.Required <= termsTextVersion
                ? new StartGate(StartGateState.Blocked, StartGateStep.Terms, true, true, false, termsChanged)
                : new StartGate(StartGateState.OpenNeedsUpdate, null, true, true, false, termsChanged);
        }

        return new StartGate(StartGateState.Open, null, true, true, true, false);
    }

    /// <summary>
    /// Whether the play entry must wait. A gate still checking or blocked does; an open or
    /// offline gate lets the player play.
    /// </summary>
    public bool Blocks => State is StartGateState.Checking or StartGateState.Blocked;

    /// <summary>
    /// Whether a failed sign-in request was our service being down rather than a rejection.
    /// On a challenge submit every failure counts except <see cref="CommunityOutcome.TooFast"/>,
    /// which is a frequency refusal; on any other route only
    /// <see cref="CommunityOutcome.Offline"/> and <see cref="CommunityOutcome.ServerError"/> do.
    /// </summary>
    public static bool IsOurSignInOutage(CommunityOutcome outcome, bool isChallenge)
    {
        // The default outcome means no failure was recorded, so it is never an outage.
        if (outcome == default)
            return false;
        // On a challenge submit, anything but a frequency refusal is read as the service failing,
        // not as the player being rejected.
        if (isChallenge)
            return outcome != CommunityOutcome.TooFast;
        return outcome is CommunityOutcome.Offline or CommunityOutcome.ServerError;
    }

    /// <summary>
    /// Whether the gate applies to a run at all. A screenshot run (<c>--screenshot</c> followed
    /// by a non-empty value) is not gated.
    /// </summary>
    public static bool AppliesToRun(IReadOnlyList<string> arguments)
    {
        // The loop stops one short of the end so arguments[i + 1] always exists. A trailing
        // --screenshot with no value leaves the run gated.
        for (var i = 0; i < arguments.Count - 1; i++)
        {
            if (string.Equals(arguments[i], "--screenshot", StringComparison.OrdinalIgnoreCase)
                && arguments[i + 1].Length > 0)
                return false;
        }
        return true;
    }

    /// <summary>Whether <paramref name="view"/> shows the community's current terms — null reads
    /// as false, and a view that has accepted no terms has no terms to be current.</summary>
    public static bool TermsCurrent(AccessView? view)
    {
        if (view is not null)
        {
            var terms = view.Terms;
            // Accepted is 0 when nothing has been accepted. Without this check, a view whose
            // Required is also 0 would read as current.
            if (terms.Accepted > 0)
                return terms.Accepted >= terms.Required;
        }
        return false;
    }
}
