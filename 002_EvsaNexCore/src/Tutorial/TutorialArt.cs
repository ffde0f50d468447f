namespace EvsaNex.Core.Tutorial;

///<summary>Which full-width art (if any) a join-guide screen shows above its table.</summary>
public enum TutorialArt
{
  ///<summary>No art beyond the top image.</summary>
  None,
  ///<summary>The game's own payment screen bars.</summary>
  PayBars,
  ///<summary>Three rigs side by side.</summary>
  Rigs,
  ///<summary>The in-game door's steps.</summary>
  Steps
}
