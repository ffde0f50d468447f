using System;

namespace EvsaNex.Core.Tutorial;

/// <summary>
/// The rules of the guided tour as pure functions, so they can be tested without a window:
/// which outcome records the tour as seen, and when the offer may appear.
/// </summary>
public static class TutorialPlan
{
    /// <summary>The version this launcher ships. Only a larger number shows the tour to someone who has seen an earlier one.</summary>
    public const int CurrentVersion = 1;

    /// <summary>The number of screens in the guided tour.</summary>
    public const int ScreenCount = 8;

    /// <summary>True once the player has been recorded as having seen the current version.</summary>
    public static bool IsSeen(int seenVersion) =>
        seenVersion >= CurrentVersion;

    /// <summary>
    /// The next persisted version after the tour ends: only a completed tour records the
    /// current version; any other outcome leaves the version unchanged.
    /// </summary>
    public static int SeenVersionAfter(TutorialOutcome outcome, int seenVersion) =>
        outcome != TutorialOutcome.Seen
            ? seenVersion
            : Math.Max(seenVersion, CurrentVersion);

    /// <summary>
    /// Whether the offer may appear on its own: a version not seen yet, not already offered
    /// this session, no other panel shown or waiting to appear (<paramref name="anotherPanelOpen"/>),
    /// the window in front of the player, no copy of the game running, not an automated run
    /// and no intro playing.
    /// </summary>
    public static bool IsDueNow(int seenVersion, bool offeredThisSession, bool anotherPanelOpen, bool windowInFront, bool gameRunning, bool automatedRun, bool introPlaying) =>
        (!IsSeen(seenVersion) && !offeredThisSession && !anotherPanelOpen)
        & windowInFront
        & !gameRunning
        & !automatedRun
        & !introPlaying;

    /// <summary>
    /// Whether the Help button may open the tour now: never while a copy of the game is running,
    /// same reason as <see cref="IsDueNow"/>.
    /// </summary>
    public static bool MayOpenOnRequest(bool gameRunning) =>
        !gameRunning;
}
