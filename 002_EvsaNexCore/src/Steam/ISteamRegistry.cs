namespace EvsaNex.Core.Steam;

///<summary>Steam's installation folder and the Steam account most recently signed into on this
///machine. The Windows implementation reads the Steam client's own registry keys; any other
///platform promises the same answers from its own client.</summary>
public interface ISteamRegistry
{
  ///<summary>Steam's own install folder, or null when it isn't installed.</summary>
  string? GetSteamPath();

  ///<summary>The signed-in Steam account's community Account ID, or null when nobody is
  ///signed in. Derived from Steam's 64-bit ID of the same account, down to 32 bits.</summary>
  uint? GetActiveAccountId();
}
