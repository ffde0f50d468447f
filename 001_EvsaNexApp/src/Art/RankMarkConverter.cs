using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Shapes;
using Data = System.Windows.Data;

namespace EvsaNex.App.Art;

/// <summary>
/// Halloween mark for ranks 1 to 3: a jack-o'-lantern for the first, candles for the others.
/// </summary>
public sealed class RankMarkConverter : Data.IValueConverter
{
    /// <summary>
    /// Returns null, drawing nothing, for any value that is not an int from 1 to 3.
    /// </summary>
    public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
    {
        if (value is not int rank || rank is < 1 or > 3)
        {
            return null;
        }

        // Art is laid out on a 44 by 44 grid and the Viewbox shrinks it to 30.
        var art = new Canvas { Width = 44, Height = 44 };
        if (rank == 1)
        {
            art.Children.Add(HalloweenArt.Place(HalloweenArt.Pumpkin(), 44, 0, 2));
        }
        else
        {
            // Two candles for the second rank, one for the third, each with a
            // halo around its flame.
            var lamps = rank == 2
                ? new List<(double Left, double Scale)> { (6, 1.0), (24, 0.8) }
                : new List<(double Left, double Scale)> { (14, 1.0) };
            foreach (var (left, scale) in lamps)
            {
                // The tip of the wick, on which the flame rests.
                var wickTop = 44 - 42 * scale + 14 * scale;
                var halo = new Ellipse
                {
                    Width = 30 * scale,
                    Height = 30 * scale,
                    Fill = HalloweenArt.CandleHalo(128),
                };
                // Centres the 30-wide halo on the wick (x = 7 * scale inside the candle) and 5.5 *
                // scale above its tip, roughly the flame's middle.
                Canvas.SetLeft(halo, left + 7 * scale - 15 * scale);
                Canvas.SetTop(halo, wickTop - 5.5 * scale - 15 * scale);
                art.Children.Add(halo);
                art.Children.Add(HalloweenArt.Place(HalloweenArt.Candle(), 14 * scale, left, 44 - 42 * scale));
                var flame = HalloweenArt.Flame(HalloweenArt.FlameBrush(), 0.42 * scale);
                // Flame(0.42 * scale) is 8.4 * scale wide, so subtracting 4.2 * scale centres it
                // on the wick.
                Canvas.SetLeft(flame, left + 7 * scale - 4.2 * scale);
                // 10.92 is 26 * 0.42, the flame height; adding 0.5 * scale lets its base overlap
                // the wick tip slightly.
                Canvas.SetTop(flame, wickTop - 10.92 * scale + 0.5 * scale);
                art.Children.Add(flame);
            }
        }
        return new Viewbox { Width = 30, Height = 30, Child = art, IsHitTestVisible = false };
    }

    /// <summary>
    /// The mark is display-only, so no value is written back.
    /// </summary>
    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => Data.Binding.DoNothing;
}
