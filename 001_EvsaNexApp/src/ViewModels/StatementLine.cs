namespace EvsaNex.App.ViewModels;

/// <summary>
/// One line of a statement: its name, the explanation under it in small print, its amount, the
/// short text of the share column, how it is drawn, and whether the amount reads as a loss.
/// </summary>
public sealed record StatementLine(string Label, string Note, string Amount, string Share,
    StatementTone Tone, bool IsNegative = false);
