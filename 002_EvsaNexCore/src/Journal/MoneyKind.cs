namespace EvsaNex.Core.Journal;

using EvsaNex.Core.IO;

using System.Text.Json.Serialization;

///<summary>
///Contexte est passé avec l'argent, dont déterminer le "trigger".
///</summary>
[UnknownEnumValue(MoneyKind.Unexplained)] public enum MoneyKind
{ Delivery, GameFine, Tollgate, Ferry, Train, CancelPenalty, Unexplained }
