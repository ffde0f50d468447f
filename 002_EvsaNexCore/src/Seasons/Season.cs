namespace EvsaNex.Core.Seasons;

///<summary>A seasonal theme, running from a start date to an end date.</summary>
public enum Season { None, Halloween, Winter }
