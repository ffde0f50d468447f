namespace EvsaNex.Core.Tutorial;

///<summary>How a target app's guided tile shows on a main menu.</summary>
public enum GiftTileState
{
  ///<summary>Its offline copy is here: the plain tile, opening the target.</summary>
  Hidden,
  ///<summary>Not installed, no offline copy yet: a spinner, locked, and always live so a click
  ///restarts a failed fetch.</summary>
  Waiting,
  ///<summary>Downloaded and ready: an eye-catching tile that plays that partner's introduction.</summary>
  Ready
}
