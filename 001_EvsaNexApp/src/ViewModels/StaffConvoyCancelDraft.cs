/*
 * Holds a staff decision to cancel a convoy, as a reason draft for the base class to run. Its
 * title, name, effect and question are all worded from the convoy through ConvoyDisplay. Its
 * labels are in French.
 */
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed class StaffConvoyCancelDraft : StaffReasonDraft
{
    public StaffConvoyCancelDraft(ConvoyView convoy, Func<StaffConvoyCancelDraft, Task> send, Action close)
        : base(draft => send((StaffConvoyCancelDraft)draft), close)
    {
        Convoy = convoy;
    }

    public ConvoyView Convoy { get; }
    public override string Title => "Annuler le dorlavan".ToUpperInvariant();
    public override string Name => ConvoyDisplay.Title(Convoy);
    public override string Effect => Messages.StaffConvoyCancelEffect(ConvoyDisplay.Title(Convoy), ConvoyDisplay.When(Convoy));
    public override string ReasonLabel => "Raison de l'annulation, pour le journal du staff (obligatoire, les joueurs voient seulement « annulé »)";
    public override string Question => Messages.StaffConvoyCancelQuestion(ConvoyDisplay.Title(Convoy));
}
