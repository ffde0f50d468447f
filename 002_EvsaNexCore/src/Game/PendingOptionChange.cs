namespace EvsaNex.Core.Game;

/// <summary>
/// A change to the active profile that is accumulating while the convoy is
/// still together.
///
/// Changing profile writes the game at once — the game rereads its settings
/// file only once per session. But some values only mean something once the
/// game reads them without running a session: a driving value whose file is
/// never reloaded changes no behaviour under a yearly, where departure is
/// done on one of the convoy and every returning cruise is a fresh session.
/// Those wait here — not as booleans, because only the player who made the
/// change knows what they are worth, presets have no boolean, and the door
/// has to reapply the convoy's configuration exactly as the player left it.
/// Switching back to the previous profile drops the choice: nothing had
/// changed.
/// </summary>
public sealed record PendingProfileChange(
    string ProfileConfig,
    DrivingPreset? Preset = null,
    bool TimeZones = false,
    bool? SteeringWheel = null,
    bool? NonSynchronizedGearbox = null)
{
    /// <summary>
    /// The settings of the convoy as the player had left them, copied in the
    /// SAME session as the change: a player may share one game folder between
    /// Convoyer and Speedbike, and a later copy would show the game's
    /// convoyer.cfg, which is the convoy's act — and would duel with it at the
    /// first start. Null on a change record persisted before this field.
    /// </summary>
    public IReadOnlyList<ConvoySetting>? Convoy { get; init; }

    /// <summary>
    /// What was on screen when the change was made, kept beside it so the
    /// main screen can say what the game will read at departure: the preset
    /// when there is one, every other driving option whose value is
    /// determined — one the driving preset forces, or one pinned on its
    /// screen, which applies whatever the convoy has left there — or, for
    /// an option left on Auto, whatever the convoy will have left it at by
    /// departure.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Seen { get; init; }

    /// <summary>True when the record changes nothing that could wait.</summary>
    public bool IsEmpty =>
        Preset is null && !TimeZones && Options().Count == 0 && Convoy is not { Count: > 0 };

    /// <summary>The waiting value of one option, with the change's own meaning.</summary>
    public bool? OptionOf(DrivingOption option) =>
        option == DrivingOption.SteeringWheel ? SteeringWheel : NonSynchronizedGearbox;

    /// <summary>A copy waiting on that option.</summary>
    public PendingProfileChange WithOption(DrivingOption option, bool? isOn) =>
        option == DrivingOption.SteeringWheel
            ? this with { SteeringWheel = isOn }
            : this with { NonSynchronizedGearbox = isOn };

    /// <summary>Every option that is waiting, in the order they are laid out in the game.</summary>
    public IReadOnlyList<KeyValuePair<DrivingOption, bool>> Options() =>
        Enum.GetValues<DrivingOption>()
            .Where(option => OptionOf(option).HasValue)
            .Select(option => KeyValuePair.Create(option, OptionOf(option)!.Value))
            .ToList();
}

/// <summary>
/// The game's files after the convoy has stopped being together, and what the
/// launcher could not return over them.
/// </summary>
/// <param name="Settings">What the files hold once the launcher is done.</param>
/// <param name="Applied">The changes certain to be in the game as the player made them.</param>
/// <param name="Failures">What could not be returned, with why.</param>
/// <param name="Overridden">
/// Waiting changes that were never in the game: the experience the member had
/// left the game on was reading its OWN copy, so the change was made over a
/// configuration that the game will not load. Reinstated over the file to come
/// from the game's backup — which is not current either, for the same reason.
/// </param>
public sealed record DepartureChanges(
    EvsaNex.Core.Settings.AppSettings Settings,
    IReadOnlyList<PendingProfileChange> Applied,
    IReadOnlyList<DepartureFailure> Failures)
{
    /// <summary>
    /// Defaults to empty rather than null, so callers can enumerate it without a check when no
    /// change was overridden.
    /// </summary>
    public IReadOnlyList<PendingProfileChange> Overridden { get; init; } = Array.Empty<PendingProfileChange>();
}

/// <summary>
/// What <see cref="DepartureRestorer"/> could not return: what was lost, and for
/// what reason.
/// </summary>
public sealed record DepartureFailure(PendingProfileChange Change, string Reason);
