namespace EvsaNex.Core.Mods;

///<summary>Where one load-order entry's file comes from and can be refreshed from.</summary>
public enum ActiveModSource
{
  ///<summary>A Steam Workshop subscription id is named — the file stays with Steam.</summary>
  Workshop,
  ///<summary>A manifest URL is named — downloadable, refreshed from this app.</summary>
  Local
}
