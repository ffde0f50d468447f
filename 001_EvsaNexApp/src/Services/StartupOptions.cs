namespace EvsaNex.App.Services;

public sealed record StartupOptions(
    string? ManifestLocation,
    string? DataFolder,
    string? DocumentsFolder,
    bool NoLaunch,
    bool NoIntro,
    bool OfflineArt,
    bool NoClipboard,
    bool StartInBackground,
    string? ScreenshotPath)
{
    private static readonly string[] HandOverSwitches = ["--updated-from", "--apply-update", "--wait-pid"];

    /// <summary>
    /// Stored as given. Nothing here checks that the path exists.
    /// </summary>
    public string? GameFolder { get; init; }

    public bool SoftwareRendering { get; init; }

    public string? SteamFolder { get; init; }

    /// <summary>
    /// Defaults to "week" when the switch is given with no word after it, or when the next argument
    /// is another switch.
    /// </summary>
    public string? JournalSample { get; init; }

    /// <summary>
    /// What text SizeText.Parse accepts is decided there.
    /// </summary>
    public (double width, double height)? WindowSize { get; init; }

    /// <summary>
    /// Kept only between 0.5 and 4.0. For example, "--render-scale 5" leaves this null rather than
    /// clamping it to 4.
    /// </summary>
    public double? RenderScale { get; init; }

    /// <summary>
    /// Kept only between 0 and 20000 ms. A missing or out-of-range value falls back to 1800, not to
    /// null.
    /// </summary>
    public int ScreenshotDelayMs { get; init; } = 1800;

    /// <summary>
    /// Kept only between 1 and 200. Otherwise a single frame is taken.
    /// </summary>
    public int ScreenshotFrames { get; init; } = 1;

    /// <summary>
    /// Kept only between 50 and 10000 ms. Otherwise 500 is used.
    /// </summary>
    public int ScreenshotEveryMs { get; init; } = 500;

    public string? OpenOverlay { get; init; }

    /// <summary>
    /// Taken as given, without lowering its case, unlike the overlay values.
    /// </summary>
    public string? OpenRankings { get; init; }

    /// <summary>
    /// Lower-cased so that a decision word compares without regard to case.
    /// </summary>
    public string? StaffDecision { get; init; }

    /// <summary>
    /// Only screens 1 to 8 are accepted.
    /// </summary>
    public int? TutorialScreen { get; init; }

    /// <summary>
    /// Only "fr" and "en" are recognised, ignoring case. Any other value leaves the language unset.
    /// </summary>
    public EvsaNex.Core.Tutorial.TutorialLanguage? TutorialLanguage { get; init; }

    public string? StaffReason { get; init; }

    // A run that shows no window competes with nothing and is watched by nobody. It exists
    // so the build can be poked at from a test instead of a person having to sit in it
    public bool IsAutomatedRun => StartInBackground || DocumentsFolder != null;

    // Saved over a file so identical pixels can be found, and at a fixed point in the
    // animation so the frame is the same every time
    public string? MotionStill { get; init; }

    /// <summary>
    /// Any integer is kept. Unlike the tutorial and guide screens, no range is checked here.
    /// </summary>
    public int? OpenJournalTab { get; init; }

    public string? OpenDriver { get; init; }

    /// <summary>
    /// Lower-cased so that page names compare without regard to case.
    /// </summary>
    public string? Overlay { get; init; }

    public bool OverlayBackdrop { get; init; }

    public string? OverlayPanel { get; init; }

    public string? OverlayPage { get; init; }

    /// <summary>
    /// A fraction from 0 to 1, parsed with the invariant culture so "0.5" reads the same on every
    /// machine.
    /// </summary>
    public double? OverlayScroll { get; init; }

    /// <summary>
    /// Seconds from 0 to 10000. Anything outside that, or text that is not a number, leaves this
    /// unset.
    /// </summary>
    public int? ServerSample { get; init; }

    public bool OnlineSample { get; init; }

    /// <summary>
    /// What an unknown name produces is decided by RoadGags.Parse, not here.
    /// </summary>
    public EvsaNex.Core.Art.RoadGag? RoadGag { get; init; }

    // A sample journal written to disk so a screenshot has something real to show. It is
    // never written unless asked for, because a file in the journal folder is a logbook
    // someone actually ran
    public bool DemoIdentity { get; init; }

    // Point at a running Test host for data, without being one
    //
    // A convoy and a driver only exist on a client once a host has made them, and the
    // host this build merges with at install time (see MergeCoordinator) is desktop, not
    // Test. That left `--live-from-test-host` doing nothing behind its checks. `--data-dir`
    // is already that host's share, so switching the second instance on reaches the same
    // place the in-process one would: binds and the chat hub only, no window, and no
    // seeding of its own
    public bool LiveFromTestHost { get; init; }

    // A local journal and standing to draw, so both ends of one — the badge a driver comes
    // back with (`win`, `shake-needed`, `tail`) and a rank climbing — can be seen without
    // having to sit in a convoy to earn it
    public string? RewardsSample { get; init; }

    // Moves the clock the result screen and journal are read at. "Today" is the one thing
    // in the game that changes between two runs of the same build, so a week's fills are
    // showed making sense by setting it rather than by waiting for a Saturday
    public DateOnly? Today { get; init; }

    /// <summary>
    /// A fraction from 0 to 1, invariant culture. Anything else leaves this null.
    /// </summary>
    public double? UpdateSample { get; init; }

    // What report the Graphics card reads instead of the machine it is running on
    public string? GpuSample { get; init; }

    public bool FpsSample { get; init; }

    // Fills the Driving board before a screenshot is taken. A board needs a sorted week to
    // be a board at all, so it cannot be told to appear — it is built at the same point the
    // rewards sample is, and opens over it
    public string? BoardSample { get; init; }

    // Captures the Motion timing sample without a visible window. This is for validation
    // after the snow layer was removed: it proves the game's real tick still runs while
    // keeping desktop validation away from the visible shell.
    public bool Offscreen { get; init; }

    // Advances that offscreen tick, and lets it be timed rather than watched.
    public bool OffscreenMotion { get; init; }

    /// <summary>
    /// Requires both --screenshot and --offscreen. Otherwise the path is ignored.
    /// </summary>
    public string? PerfReport { get; init; }

    /// <summary>
    /// Uses the same gate as the perf report.
    /// </summary>
    public string? SmokeReport { get; init; }

    /// <summary>
    /// Set only in offscreen screenshot runs that also write a perf report.
    /// </summary>
    public bool OffscreenDrawn { get; init; }

    /// <summary>
    /// Needs --screenshot. With no word after the switch, it falls back to "convoys".
    /// </summary>
    public string? StaffSample { get; init; }

    /// <summary>
    /// Needs --screenshot and an explicit word. A bare switch leaves this null, with no fallback.
    /// </summary>
    public string? GateSample { get; init; }

    /// <summary>
    /// Uses the same rules as the gate sample: needs --screenshot and an explicit word.
    /// </summary>
    public string? OptionalSample { get; init; }

    /// <summary>
    /// Needs --screenshot. Only steps 1 to 4 are accepted.
    /// </summary>
    public int? GuideSample { get; init; }

    /// <summary>
    /// Any integer is kept, with no range check, the same as the journal tab.
    /// </summary>
    public int? GraphicsTab { get; init; }

    // 1 to advance the ratio preview one scale step, 2 back; unset draws the card as is
    public int? GraphicsStep { get; init; }

    public string? UpscalingPath { get; init; }

    public string? DiagnosisMode { get; init; }

    public string? UpdateFeedUrl { get; init; }

    public string? DevUpdateKey { get; init; }

    public string? DevOrigin { get; init; }

    /// <summary>
    /// Read from the raw arguments, even though the switch is removed from the kept list.
    /// </summary>
    public string? UpdatedFrom { get; init; }

    public string? ApplyUpdateTarget { get; init; }

    /// <summary>
    /// Any integer is accepted here. This switch and its value are also stripped from the kept
    /// arguments.
    /// </summary>
    public int? WaitForProcessId { get; init; }

    /// <summary>
    /// These are the arguments with the hand-over switches and their values removed. They are not
    /// the original list.
    /// </summary>
    public IReadOnlyList<string> Arguments { get; init; } = [];

    public static StartupOptions Parse(IReadOnlyList<string> arguments)
    {
        // Read first because a screenshot implies a background run without the intro, and several
        // samples below are only honoured when it is set.
        var screenshotPath = Value("--screenshot");
        var cleanedArguments = new List<string>();
        for (var i = 0; i < arguments.Count; i++)
        {
            // Each hand-over switch is dropped together with the argument after it, so the kept
            // list never passes an update hand-over on to a relaunch. The match ignores case, like
            // HasSwitch and Value. If the switch is last, the skip runs past the end and the loop
            // simply stops.
            if (HandOverSwitches.Contains(arguments[i], StringComparer.OrdinalIgnoreCase))
            {
                i++;
            }
            else
            {
                cleanedArguments.Add(arguments[i]);
            }
        }

        return new StartupOptions(
            Value("--manifest"),
            Value("--data-dir"),
            Value("--documents-dir"),
            HasSwitch("--no-launch"),
            HasSwitch("--no-intro") || screenshotPath is not null,
            HasSwitch("--offline-art"),
            HasSwitch("--no-clipboard"),
            HasSwitch("--background") || screenshotPath is not null,
            screenshotPath)
        {
            GameFolder = Value("--game-dir"),
            SoftwareRendering = HasSwitch("--software-rendering"),
            SteamFolder = Value("--steam-dir"),
            JournalSample = HasSwitch("--journal-sample")
                ? ((Value("--journal-sample") is { } jm && !jm.StartsWith("--", StringComparison.Ordinal)) ? jm : "week")
                : null,
            OpenJournalTab = int.TryParse(Value("--open-journal"), out var jt) ? jt : null,
            OpenDriver = Value("--open-driver"),
            WindowSize = SizeText.Parse(Value("--window-size")),
            OpenOverlay = Value("--open-overlay"),
            OpenRankings = Value("--open-rankings"),
            StaffDecision = Value("--staff-decision")?.ToLowerInvariant(),
            StaffReason = Value("--staff-reason"),
            TutorialScreen = int.TryParse(Value("--tutorial-screen"), out var ts) && ts is >= 1 and <= 8 ? ts : null,
            TutorialLanguage = Value("--tutorial-lang")?.ToLowerInvariant() switch
            {
                "fr" => EvsaNex.Core.Tutorial.TutorialLanguage.French,
                "en" => EvsaNex.Core.Tutorial.TutorialLanguage.English,
                _ => null
            },
            MotionStill = Value("--motion-still"),
            RenderScale = double.TryParse(
                    Value("--render-scale"),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var scale)
                && scale is >= 0.5 and <= 4.0
                    ? scale
                    : null,
            ScreenshotDelayMs = int.TryParse(Value("--screenshot-delay"), out var d) && d is >= 0 and <= 20000 ? d : 1800,
            ScreenshotFrames = int.TryParse(Value("--screenshot-frames"), out var sf) && sf is >= 1 and <= 200 ? sf : 1,
            ScreenshotEveryMs = int.TryParse(Value("--screenshot-every"), out var se) && se is >= 50 and <= 10000 ? se : 500,
            // A flag with no word still opens one: --overlay is a pixel ask more often than
            // it is naming a page
            Overlay = HasSwitch("--overlay")
                ? (Value("--overlay") is { } ow && !ow.StartsWith("--", StringComparison.Ordinal)
                    ? ow.ToLowerInvariant()
                    : "open")
                : null,
            OverlayBackdrop = HasSwitch("--overlay-backdrop"),
            OverlayPanel = Value("--overlay-panel")?.ToLowerInvariant(),
            OverlayPage = Value("--overlay-page")?.ToLowerInvariant(),
            OverlayScroll = double.TryParse(
                    Value("--overlay-scroll"),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var overlayScroll)
                && overlayScroll is >= 0 and <= 1
                    ? overlayScroll
                    : null,
            ServerSample = int.TryParse(Value("--server-sample"), out var sampleSeconds) && sampleSeconds is >= 0 and <= 10000 ? sampleSeconds : null,
            // Online is measured against the build's own host, not any dedicated server:
            // the row that belongs to the server tab is a different count and must not be
            // able to fill this one
            OnlineSample = screenshotPath is not null && HasSwitch("--online-sample"),
            RoadGag = EvsaNex.Core.Art.RoadGags.Parse(Value("--road-gag")),
            DemoIdentity = HasSwitch("--demo-identity") || HasSwitch("--journal-sample") || HasSwitch("--rewards-sample"),
            LiveFromTestHost = HasSwitch("--live-from-test-host") && Value("--data-dir") is not null,
            RewardsSample = HasSwitch("--rewards-sample")
                ? (Value("--rewards-sample") is { } rw && !rw.StartsWith("--", StringComparison.Ordinal)
                    ? rw.ToLowerInvariant()
                    : null)
                : null,
            Today = DateOnly.TryParseExact(
                    Value("--today"),
                    "yyyy-MM-dd",
                    System.Globalization.CultureInfo.InvariantCulture,
                    System.Globalization.DateTimeStyles.None,
                    out var day)
                ? day
                : (DateOnly?)null,
            UpdateSample = double.TryParse(
                    Value("--update-sample"),
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture,
                    out var up)
                && up is >= 0 and <= 1
                    ? up
                    : null,
            GpuSample = Value("--gpu-sample"),
            FpsSample = HasSwitch("--fps-sample"),
            BoardSample = screenshotPath is not null && HasSwitch("--journal-sample") ? Value("--board-sample") : null,
            Offscreen = screenshotPath is not null && HasSwitch("--offscreen"),
            OffscreenMotion = screenshotPath is not null && HasSwitch("--offscreen") && HasSwitch("--offscreen-motion"),
            PerfReport = screenshotPath is not null && HasSwitch("--offscreen") ? Value("--perf-report") : null,
            SmokeReport = screenshotPath is not null && HasSwitch("--offscreen") ? Value("--smoke-report") : null,
            OffscreenDrawn = screenshotPath is not null && HasSwitch("--offscreen") && HasSwitch("--offscreen-drawn") && Value("--perf-report") is not null,
            // Invites need a route and a staff role between them, so a convoys sample fills
            // a bare journal from scratch: an empty screenshot of a feature is a feature
            // nobody can see
            StaffSample = screenshotPath is not null && HasSwitch("--staff-sample")
                ? (Value("--staff-sample") is { } st && !st.StartsWith("--", StringComparison.Ordinal)
                    ? st.ToLowerInvariant()
                    : "convoys")
                : null,
            // Live needs a world to drive past; Test keeps waiting for both, because the
            // board that came before that was the thing nobody was here for
            GateSample = screenshotPath is not null && HasSwitch("--gate-sample") && Value("--gate-sample") is { } gs && !gs.StartsWith("--", StringComparison.Ordinal)
                    ? gs.ToLowerInvariant()
                    : null,
            OptionalSample = screenshotPath is not null && HasSwitch("--optional-sample") && Value("--optional-sample") is { } rs && !rs.StartsWith("--", StringComparison.Ordinal)
                    ? rs.ToLowerInvariant()
                    : null,
            GuideSample = screenshotPath is not null && int.TryParse(Value("--guide-sample"), out var guideAt) && guideAt is >= 1 and <= 4 ? guideAt : null,
            GraphicsTab = int.TryParse(Value("--graphics-tab"), out var graphicsTab) ? graphicsTab : null,
            GraphicsStep = int.TryParse(Value("--graphics-step"), out var graphicsStep) ? graphicsStep : null,
            UpscalingPath = Value("--upscaling-path"),
            DiagnosisMode = Value("--diagnosis-mode"),
            UpdateFeedUrl = Value("--update-feed"),
            DevUpdateKey = Value("--dev-update-key"),
            DevOrigin = Value("--dev-origin"),
            UpdatedFrom = Value("--updated-from"),
            ApplyUpdateTarget = Value("--apply-update"),
            WaitForProcessId = int.TryParse(Value("--wait-pid"), out var waitPid) ? waitPid : null,
            Arguments = cleanedArguments
        };

        // Matches whole arguments only, ignoring case. A "--name=value" form is never recognised
        // by this or by Value.
        bool HasSwitch(string name) => arguments.Contains(name, StringComparer.OrdinalIgnoreCase);

        string? Value(string name)
        {
            // Stops one short of the end, so a name in the last position has no value and returns
            // null. Only the first match counts, and the next argument is returned even when it is
            // another switch, which is why several options reject a value starting with "--".
            for (var i = 0; i < arguments.Count - 1; i++)
            {
                if (string.Equals(arguments[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    return arguments[i + 1];
                }
            }

            return null;
        }
    }
}
