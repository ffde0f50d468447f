namespace EvsaNex.Core.Mods;

///<summary>What toggling one mod's enabled/disabled state concluded.</summary>
public enum ModSwitchResult { Unchanged, Disabled, Enabled, WaitsForGameToClose }
