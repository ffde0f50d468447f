namespace EvsaNex.Core.Telemetry;

///<summary>Whether our truck plugin is present, in the game's own mod folders and enabled.</summary>
public enum PluginState { GameMissing, Absent, Installed, Outdated }
