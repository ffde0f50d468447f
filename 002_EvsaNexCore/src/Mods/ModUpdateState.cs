namespace EvsaNex.Core.Mods;

///<summary>Where an offline file's update indicator stands.</summary>
public enum ModUpdateState
{
  ///<summary>Up to date, absent, or no offer to show.</summary>
  Hidden,
  ///<summary>Badge and a clickable update.</summary>
  Available,
  ///<summary>Badge, spinner, line (a disabled button reads as greyed).</summary>
  Working,
  ///<summary>Line only.</summary>
  Done,
  ///<summary>Badge and a clickable retry.</summary>
  Failed,
  ///<summary>Put away while the game is at it.</summary>
  Locked
}
