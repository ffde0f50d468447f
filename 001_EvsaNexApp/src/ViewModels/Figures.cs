using EvsaNex.Core.Journal;

namespace EvsaNex.App.ViewModels {
    
    // Rows and marks handed to XAML as flat text and done numbers.
    // The views hold no money rule of their own.
    public sealed record LoanCard(string Title, string Remaining,
        double Repaid, string RepaidLine, string TermLine,
        string PaymentLine, string LeftLine);
    
    // A note on the loan's own time line, placed by its day.
    public sealed record LoanMark(int Day, string Label);
    
    // One row of the truck-driven record.
    public sealed record TruckDrivenRow(string Name, string Since,
        bool IsLatest);
    
    // One row of the journal's shared period picker.
    public sealed record PeriodChoice(LedgerPeriod Period, string Label,
        bool IsSelected);
    
    // One figure of the branded home panel, with its tone already
    // decided so the XAML only maps a brush.
    public sealed record HomeFigure(string Label, string Value,
        string Detail, HomeTone Tone);
    
    // One driver of the roster, shown as a card. HasFigures tells the
    // card whether to show its figures.
    public sealed record DriverRosterRow(int Index, string Number,
        string Title, string Line, string Earns, string Costs,
        string Leaves, string Share, bool HasFigures);
}
