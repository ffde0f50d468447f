namespace EvsaNex.Core.Telemetry;

///<summary>Switches the shared-memory block carries that logbook lines lean on, one bit per
///switch. <see cref="None"/> over a file without them.</summary>
[Flags]
public enum TruckSwitches
{
  /// <summary>
  /// Each switch is its own bit, so several combine in one value; None (zero) means no switch is
  /// set.
  /// </summary>
  None = 0,
  Engine = 1 << 0,
  Electric = 1 << 1,
  ParkingBrake = 1 << 2,
  LowBeam = 1 << 3,
  HighBeam = 1 << 4,
  ParkingLights = 1 << 5,
  Beacon = 1 << 6,
  Wipers = 1 << 7,
  Trailer = 1 << 8,
  EngineBrake = 1 << 9,
  LeftBlinker = 1 << 10,
  RightBlinker = 1 << 11,
  Hazard = 1 << 12,
  BrakeLight = 1 << 13,
  AirWarning = 1 << 14,
  AirEmergency = 1 << 15
}
