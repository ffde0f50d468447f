namespace EvsaNex.Core.Update;

///<summary>Whether the hand-over to the staged file was managed, and why not when it
///wasn't.</summary>
public enum HandOverResult
{
  ///<summary>The hand-over started; the old process may fade out.</summary>
  Started,
  ///<summary>The hand-over failed: the file on disk was left alone.</summary>
  Failed,
  ///<summary>Not attempted at all.</summary>
  Blocked
}
