namespace EvsaNex.Core.Overlay;

///<summary>Wheel-scroll actions the overlay can be bound to.</summary>
public enum OverlayNavAction
{ PreviousPage, NextPage, ScrollUp, ScrollDown, Previous, Next, ToggleCompact }

///<summary>Which job (or nothing, for page-local actions) a wheel action acts on.</summary>
public enum OverlayStepTarget
{ None, Day, Period }
