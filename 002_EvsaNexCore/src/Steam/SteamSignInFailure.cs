namespace EvsaNex.Core.Steam;

///<summary>Which part of Steam sign-in failed.</summary>
public enum SteamSignInFailure
{ Cancelled, InvalidResponse, RejectedBySteam, TimedOut, Network, BrowserNotOpened, ListenerUnavailable }
