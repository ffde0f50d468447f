namespace EvsaNex.App.ViewModels;

/// <summary>A small record for the "label / value" panels.</summary>
public sealed record LabelledValue(string Label, string Value);
