namespace EvsaNex.Core.Manifest;

///<summary>What a mod ordering slip risks.</summary>
public enum ModOrderRisk
{
  /// <summary>
  /// Crash is listed first, before Visual.
  /// </summary>
  Crash,
  Visual
}
