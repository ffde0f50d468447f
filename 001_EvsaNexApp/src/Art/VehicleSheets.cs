/*
 * Renders side-view sample sheets of the truck art to PNG files. Render builds five variants and
 * shares one fitted scale among them. Compose places each scaled truck on a dark panel above a
 * road band. Save lays out each panel off-screen and encodes it, and the returned paths keep the
 * variant order.
 */
using System.Collections.Generic;

using System.IO;

using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;

using System.Windows.Media.Imaging;

using System.Windows.Shapes;



namespace EvsaNex.App.Art;



/// <summary>Samples des camions en vue de côté, sur fond sombre, avant l'intégration.</summary>

public static class VehicleSheets

{

    private const double SheetWidth = 1600;

    private const double Margin = 40;

    private const double GroundBand = 46;



    public static IReadOnlyList<string> Render(string folder)

    {

        Directory.CreateDirectory(folder);

        var files = new List<string>();

        // The truck's length is fitted between the two 40-unit margins, so a 760-long art gives
        // (1600 − 80) / 760 = 2.
        var roadScale = (SheetWidth - 2 * Margin) / new TruckArt().ArtLength;

        foreach (var (name, facesLeft, hasTrailer, showBeam) in new[]

        {

            ("1-rig-facing-right", false, true, false), ("2-rig-facing-left", true, true, false),

            ("3-tractor-facing-right", false, false, false), ("4-tractor-facing-left", true, false, false),

            ("5-rig-with-beam", false, true, true),

        })

        {

            var road = new TruckArt { FacesLeft = facesLeft, HasTrailer = hasTrailer, ShowBeam = showBeam };

            var path = System.IO.Path.Combine(folder, name + ".png");

            // The beam variant is drawn at 0.58 of the fitted scale, and the others use the full
            // scale.
            Save(Compose(road, showBeam ? roadScale * 0.58 : roadScale), path);

            files.Add(path);

        }



        return files;

    }



    /// <summary>Le camion posé sur la bande de route, dans un panneau sombre.</summary>

    private static Grid Compose(TruckArt road, double scale)

    {

        // Panel height is the scaled truck height plus the ground band plus one margin, so a
        // 100-high art at scale 2 gives 200 + 46 + 40 = 286.
        var height = road.Height * scale + GroundBand + Margin;

        var sheet = new Grid { Width = SheetWidth, Height = height, Background = new SolidColorBrush(Color.FromRgb(20, 35, 61)) };

        sheet.Children.Add(new Rectangle { Height = GroundBand, VerticalAlignment = VerticalAlignment.Bottom, Fill = new SolidColorBrush(Color.FromRgb(26, 34, 53)) });

        // This 1-unit magenta line, 45 units above the bottom, lies on the top edge of the 46-unit
        // ground band.
        sheet.Children.Add(new Rectangle { Height = 1, VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, 45), Fill = Brushes.Magenta });



        var truck = new Canvas();

        // A render transform leaves the layout size unchanged, so the placement below multiplies
        // Height by scale itself.
        road.RenderTransform = new ScaleTransform(scale, scale);

        Canvas.SetLeft(road, Margin);

        // This puts the scaled truck's bottom on the top of the ground band, so with the numbers
        // above the top is 286 − 46 − 200 = 40.
        Canvas.SetTop(road, height - GroundBand - road.Height * scale);

        truck.Children.Add(road);

        sheet.Children.Add(truck);

        return sheet;

    }



    private static void Save(FrameworkElement sheet, string path)

    {

        // The panel is never shown in a window, so it is measured and arranged by hand, because
        // without layout the bitmap would capture nothing.
        sheet.Measure(new System.Windows.Size(sheet.Width, sheet.Height));

        sheet.Arrange(new System.Windows.Rect(0, 0, sheet.Width, sheet.Height));

        sheet.UpdateLayout();



        // At 96 DPI one device-independent unit is one pixel, and the int cast drops any
        // fractional size.
        var target = new RenderTargetBitmap((int)sheet.Width, (int)sheet.Height, 96, 96, PixelFormats.Pbgra32);

        target.Render(sheet);



        var encoder = new PngBitmapEncoder();

        encoder.Frames.Add(BitmapFrame.Create(target));

        using var output = File.Create(path);

        encoder.Save(output);

    }

}
