namespace EvsaNex.Core.Tutorial;

///<summary>Which language a tutorial guide's words are in.</summary>
public enum TutorialLanguage
{
  ///<summary>French.</summary>
  French,
  ///<summary>English.</summary>
  English
}
