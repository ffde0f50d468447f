namespace EvsaNex.Core.Mods;

///<summary>Which row of the plugin load-order audit an entry came from.</summary>
public enum ModOrderRule
{
  ///<summary>A required file isn't installed at all.</summary>
  Missing,
  ///<summary>An enabled file is not loaded before a matching map/traffic package.</summary>
  RiskyAbove,
  ///<summary>An enabled file retired by the manifest is still enabled.</summary>
  RetiredActive,
  ///<summary>An enabled file testing a future upstream release.</summary>
  TestActive,
  ///<summary>An enabled file is older than the manifest requires.</summary>
  Outdated,
  ///<summary>An installed file has a matching file name twice, so the install is no longer provably
  ///the same one.</summary>
  Duplicate,
  ///<summary>A file with the same internal package name is loaded before the manifest's file.</summary>
  UnknownAbove,
  ///<summary>A foreign copy of a manifest file is loaded over the manifest's own.</summary>
  Foreign,
  ///<summary>An enabled mysteriously empty file that does not identify itself as an event-only minimize.</summary>
  ObsoleteStub,
  ///<summary>An enabled file's partner notes must be loaded in state <c>holds</c>.</summary>
  PartnerInactive,
  ///<summary>A file the manifest loads over, anchored to the base game's <c>module/</c> rather than
  ///to another installed mod, is not loaded at all.</summary>
  BelowModule
}
