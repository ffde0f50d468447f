namespace EvsaNex.Core.Overlay;

using EvsaNex.Core.IO;

using System.Text.Json.Serialization;

///<summary>Which screen edge the overlay's drawer is attached to.</summary>
[JsonConverter(typeof(JsonStringEnumConverter<DrawerSide>))] public enum DrawerSide
{ Right, Left, Top, Bottom }
