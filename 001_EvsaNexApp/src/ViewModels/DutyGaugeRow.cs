using EvsaNex.App.Mvvm;
using EvsaNex.Core.Game;

namespace EvsaNex.App.ViewModels;

/// <summary>One gauge of the duty panel: its label, its reading in words, an optional line below it, a fill and its level.</summary>
public sealed record DutyGaugeRow(string Label, string Value, string Detail, double Fraction, bool HasBar, GaugeLevel Level);
