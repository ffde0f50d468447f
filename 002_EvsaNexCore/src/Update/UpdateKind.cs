namespace EvsaNex.Core.Update;

///<summary>How a published release reads to a member still on the running version.</summary>
public enum UpdateKind { None, Optional, Required }
