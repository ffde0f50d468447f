/*
 * Declares the three road vehicle kinds: rig, tractor and car.
 */
namespace EvsaNex.App.Art;

public enum RoadVehicleKind { Rig, Tractor, Car }
