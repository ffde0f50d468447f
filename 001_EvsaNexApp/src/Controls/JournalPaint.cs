using System.Globalization;
using System.Windows;
using System.Windows.Media;
using EvsaNex.App.ViewModels;

namespace EvsaNex.App.Controls;

/// <summary>
/// The journal's inks, read from the application resources by key, and the text its drawn
/// controls write with them.
/// </summary>
public static class JournalPaint
{
    public static Brush Brush(string key) => (Brush)Application.Current.FindResource(key);

    public static FontFamily Font(string key) => (FontFamily)Application.Current.FindResource(key);

    /// <summary>Green while good, sodium to watch, signal red when bad.</summary>
    public static Brush For(GaugeLevel level) => Brush(level switch
    {
        GaugeLevel.Bad => PaperLedger.SignalBrush,
        GaugeLevel.Watch => PaperLedger.SodiumBrush,
        _ => PaperLedger.OkBrush,
    });

    /// <summary>
    /// A line of text for <see cref="DrawingContext.DrawText"/>, measured at the DPI of the visual
    /// that draws it.
    /// </summary>
    public static FormattedText Text(Visual visual, string text, double size, Brush brush, FontWeight weight, string fontKey) =>
        new(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
            new Typeface(Font(fontKey), FontStyles.Normal, weight, FontStretches.Normal),
            size, brush, VisualTreeHelper.GetDpi(visual).PixelsPerDip);
}
