/*
 * Static brush lookup for a tablet view. Of maps each DutyStatus to a brush fetched by key from
 * JournalPaint, and any unlisted status falls back to InfoBrush. The three fixed brushes are built
 * and frozen once, when the class is first used, and every access returns the same instances.
 */
using System.Windows.Media;



using EvsaNex.Core.Journal;



namespace EvsaNex.App.Controls;



// Encres tablette : couleur par statut via JournalPaint.Brush(), plus trois teintes fixes.
// Palette fixée — RGB fixes, indépendants du thème.
static class TabletPaint
{
    public static Brush Of(DutyStatus status) => status switch
    {
        DutyStatus.Driving => JournalPaint.Brush("SodiumBrush"),
        DutyStatus.Sleeper => JournalPaint.Brush("Series2Brush"),
        DutyStatus.Rest => JournalPaint.Brush("TextBrush"),
        _ => JournalPaint.Brush("InfoBrush"),
    };



    static Brush Freeze(SolidColorBrush brush)

    {

        brush.Freeze();

        return brush;

    }



    public static Brush Track { get; } = Freeze(new SolidColorBrush(Color.FromRgb(0x1B, 0x2A, 0x45)));



    public static Brush Area { get; } = Freeze(new SolidColorBrush(Color.FromRgb(0x0F, 0x1D, 0x36)));



    public static Brush Rule { get; } = Freeze(new SolidColorBrush(Color.FromRgb(0x22, 0x32, 0x4F)));

}
