namespace EvsaNex.Core.Mods;

///<summary>How strong an audit entry's signal is.</summary>
public enum ModOrderSeverity
{
  ///<summary>Advisory.</summary>
  Info,
  ///<summary>Likely wrong, not certain.</summary>
  Warning,
  ///<summary>Almost certainly wrong.</summary>
  Danger
}
