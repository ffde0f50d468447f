namespace EvsaNex.Core.Mods;

///<summary>Where one file's install stands, fed back through <c>IProgress</c> while the install runs.</summary>
public enum ModInstallStep
{
  ///<summary>The download for this file was issued.</summary>
  Downloading,
  ///<summary>A downloaded copy is being hashed and sized against its manifest entry.</summary>
  Verifying,
  ///<summary>Installed and verified on disk. Last per file.</summary>
  Done,
  ///<summary>A patch for the installed copy is being downloaded.</summary>
  DownloadingPatch,
  ///<summary>The file is being rebuilt from the installed copy and the patch.</summary>
  Rebuilding
}
