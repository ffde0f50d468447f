namespace EvsaNex.Core.Tutorial;

///<summary>Which screen of this app's join guide to show.</summary>
public enum JoinGuideStep
{
  ///<summary>The mod box with its "Problem?" tile — the default.</summary>
  Mods = 1,
  ///<summary>An optional known-fix community file and its try-it-yourself note.</summary>
  Fixes = 2,
  ///<summary>One title's tile and its freshly downloaded notes.</summary>
  Play = 3,
  ///<summary>How connecting works once the game is up (game door only).</summary>
  InGame = 4
}
