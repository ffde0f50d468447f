/*
 * Three ways a trip ends; the UnknownEnumValue attribute on the enum is given Abandoned.
 */
namespace EvsaNex.Core.Journal;

using EvsaNex.Core.IO;

[UnknownEnumValue(TripOutcome.Abandoned)] public enum TripOutcome
{ Delivered, Cancelled, Abandoned }
