namespace EvsaNex.Core.Overlay;

///<summary>One tablet-mode decision. <see cref="None"/>: nothing to do (asleep, already where we
///belong) and <see cref="Released"/>: stop refreshing.</summary>
public enum TabletAction
{ None, FocusLogbook, FocusGame, TooFast, Released }
