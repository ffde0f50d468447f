namespace EvsaNex.Core.Manifest;

///<summary>Where the file is installed from.</summary>
public enum ModSource
{
  ///<summary>A Steam Workshop subscription, <see cref="InstalledMod.WorkshopId"/>.</summary>
  Workshop,
  ///<summary>A pinned <see cref="InstalledMod.Url"/>.</summary>
  Direct
}
