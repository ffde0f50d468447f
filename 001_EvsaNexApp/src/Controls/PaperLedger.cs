namespace EvsaNex.App.Controls;

/// <summary>
/// The keys of the journal's palette in the application resources (Theme.xaml): the brushes and
/// fonts its drawn controls look up through <see cref="JournalPaint"/>.
/// </summary>
public static class PaperLedger
{
    public const string TextBrush = nameof(TextBrush);
    public const string MutedBrush = nameof(MutedBrush);
    public const string LineBrush = nameof(LineBrush);
    public const string SurfaceBrush = nameof(SurfaceBrush);
    public const string SodiumBrush = nameof(SodiumBrush);
    public const string SignalBrush = nameof(SignalBrush);
    public const string InfoBrush = nameof(InfoBrush);
    public const string OkBrush = nameof(OkBrush);
    public const string NightDeepBrush = nameof(NightDeepBrush);
    public const string DisplayFont = nameof(DisplayFont);
    public const string BodyFont = nameof(BodyFont);
}
