namespace EvsaNex.Core.Update;

///<summary>A Windows shortcut's target and icon, as one call.</summary>
public interface IShortcutStore
{
  ///<summary>What the shortcut at <paramref name="shortcutPath"/> points at, and its icon; null when
  ///the file isn't there or can't be read.</summary>
  ShortcutTarget? Read(string shortcutPath);

  ///<summary>Creates or replaces a shortcut.</summary>
  void Save(string shortcutPath, string target, string iconPath);
}
