namespace EvsaNex.App.ViewModels;

/// <summary>
/// One bar of a breakdown: what it is, its amount, a line under it, how wide it is drawn
/// (0..1 of the largest bar) and its share of the whole.
/// </summary>
public sealed record ShareBar(string Label, string Value, string Detail, double Fraction, string Share);
