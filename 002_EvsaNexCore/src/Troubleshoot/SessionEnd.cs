namespace EvsaNex.Core.Troubleshoot;

///<summary>How the session concluded, judged on the log's tail and its history.</summary>
public enum SessionEnd
{
  ///<summary>No log file exists (the game never ran, or its data folder isn't the default).</summary>
  NoLog,
  ///<summary>The thread never joined: the log's last write is within <c>LogActiveWindow</c>, so the
  ///game is running now. A clean-looking tail proves nothing yet.</summary>
  Running,
  ///<summary>The final thread joined, and no native dump arrived since.</summary>
  Clean,
  ///<summary>A native dump arrived since the last thread joined.</summary>
  Crash,
  ///<summary>Threads still open, no dump after the last session, and the log gone quiet. Usually a
  ///kill; also what the game leaves when the whole desktop session goes down.</summary>
  Abrupt
}
