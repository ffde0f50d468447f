using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Journal;

/// <summary>View of a duty button: what it is and when it is enabled.</summary>
/// <param name="Action">Button.</param>
/// <param name="Label">Label (French).</param>
/// <param name="IsEnabled">State currently enabled.</param>
/// <param name="Why">Reason why it is disabled, or the condition expected (empty if enabled).</param>
/// <param name="IsActive">Is the state reached.</param>
/// <param name="IsSuggested">Button suggested to the driver.</param>
public sealed record DutyButtonView(DutyAction Action, string Label, bool IsEnabled, string Why, bool IsActive, bool IsSuggested);

/// <summary>Duty buttons shown in the driver’s logbook.</summary>
public static class DutyButtons
{
    /// <summary>Preset order of buttons.</summary>
    public static readonly IReadOnlyList<DutyAction> Order =
        [DutyAction.StartDay, DutyAction.StartInspection, DutyAction.WeighStation, DutyAction.Pause, DutyAction.Sleeper, DutyAction.Yard, DutyAction.PersonalUse, DutyAction.EndDay];

    /// <summary>State of all buttons from a <paramref name="day"/> on duty and the current <paramref name="reading"/> of the game (<c>null</c> if it is not running).</summary>
    public static IReadOnlyList<DutyButtonView> For(DutyDay day, DutyReading? reading, bool isModeOn) =>
        [.. Order.Select(action => One(day, action, reading, isModeOn))];

    /// <summary>State of a button from a <paramref name="day"/> on duty.</summary>
    public static DutyButtonView One(DutyDay day, DutyAction action, DutyReading? reading, bool isModeOn)
    {
        var phase = day.State.Phase;
        var active = action switch
        {
            DutyAction.Pause => phase == DayPhase.Pause,
            DutyAction.Sleeper => phase == DayPhase.Sleeper,
            DutyAction.Yard => phase == DayPhase.Yard,
            DutyAction.PersonalUse => phase == DayPhase.PersonalUse,
            DutyAction.WeighStation => phase == DayPhase.WeighStation,
            _ => false,
        };
        // The inspection button takes its alternate label while an inspection is under way
        // (Mechanical and Visual), and other buttons take it while their phase is active.
        var alternate = action == DutyAction.StartInspection ? phase is DayPhase.Mechanical or DayPhase.Visual : active;
        var label = Messages.DutyButtonLabel(action, alternate);

        if (!isModeOn)
        {
            // With logbook mode off no button is enabled, active or suggested.
            return new DutyButtonView(action, label, false, "Le mode Logbook est désactivé.", false, false);
        }

        if (reading is null)
        {
            // Without a game reading the button can still show as active, but it cannot be used.
            return new DutyButtonView(action, label, false, "Le jeu doit tourner avec le plugin.", active, false);
        }

        var refusal = day.Can(action, reading);
        var enabled = refusal == DutyRefusal.None;
        // A NotNow refusal on the button of the current phase reads as in progress rather than as
        // a refusal.
        var why = enabled ? string.Empty : active && refusal == DutyRefusal.NotNow ? "En cours." : Messages.DutyRefusalText(refusal);

        // Suggested when enabled: starting a day not yet started, or the inspection on arrival.
        var suggested = enabled && action switch
        {
            DutyAction.StartDay => !day.IsDayStarted && phase != DayPhase.PersonalUse,
            DutyAction.StartInspection => phase == DayPhase.Arrived,
            _ => false,
        };

        return new DutyButtonView(action, label, enabled, why, active, suggested);
    }
}
