namespace EvsaNex.Core.Troubleshoot;

///<summary>What a rule's single clause is measured against.</summary>
public enum ClauseKind
{
  ///<summary>A <c>Log</c> line's text, treated like a specifier with one pattern.</summary>
  Log,
  ///<summary>A crash dump's exception summary (the dump's own truncated one-liner).</summary>
  CrashException,
  ///<summary>A crash dump's fault-site line.</summary>
  CrashFault,
  ///<summary>A crash's walked frames, searched as one blob (a banner may skip frames on unwalkable x86-64
  ///code, so anchor frames are substring-searched rather than matched positionally).</summary>
  CrashStack,
  ///<summary>A crash's full reporter paths (from the ini), alongside the dump's truncated ones.</summary>
  CrashStackPath
}
