namespace EvsaNex.Core.Tutorial;

///<summary>How a tutorial guide's window closed: finished/acknowledged, or deferred.</summary>
public enum TutorialOutcome
{
  ///<summary>Finished or acknowledged: mark the guide as seen.</summary>
  Seen,
  ///<summary>Closed without finishing: this guide's task stays waiting, and it will be offered again.</summary>
  Later
}
