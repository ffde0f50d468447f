/*
 * Lists the server watch states and the staff sections as plain enums with no behaviour.
 */
using EvsaNex.App.Art;



namespace EvsaNex.App.ViewModels;



public enum ServerState

{

    Checking,

    Online,

    Offline,

    Stale,

    NotWatched

}



public enum StaffSection

{

    Convoys,

    Offences,

    Streamers,

    Journal,

    Companies

}
