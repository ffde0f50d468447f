namespace EvsaNex.Core.Workshop;

///<summary>What Steam reports about one Workshop item for this app.</summary>
public enum WorkshopItemState
{
  ///<summary>Not subscribed.</summary>
  Absent,
  ///<summary>Downloading, or enabled but its files haven't all arrived yet.</summary>
  Downloading,
  ///<summary>Subscribed and reachable.</summary>
  Installed,
  ///<summary>Subscribed, but a newer version is waiting on Steam: the files on disk are the old ones.</summary>
  UpdatePending
}
