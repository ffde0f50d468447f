/*
 * Builds frozen geometry for the night landscape (a rolling ridge topped with spruce, and a spruce
 * row along a road) and random star placements. Each builder seeds its own Random, so the same
 * arguments give the same picture. Both tree builders lay out one tile of trees, stamp that layout
 * into every tile, and pass each tree to AddSpruce, which adds its figures to the shared stream.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using EvsaNex.Core.Art;

namespace EvsaNex.App.Art;

public static class Scenery
{
    private const double RidgeStep = 8;

    // Rolling horizon ridge repeated over the tiles: a sampled skyline with spruce
    // standing on it.
    public static Geometry BuildRidge(double tile, int tiles, double height, double baseHeight, double amplitude, int seed, double treeHeight)
    {
        var random = new Random(seed);
        // Whole wave counts (1–2 and 3–5) make the skyline repeat exactly once per tile, so tiles
        // join without a seam and a tree's ridge height is the same in every tile.
        var waves1 = random.Next(1, 3);
        var waves2 = random.Next(3, 6);
        var phase1 = random.NextDouble() * 2 * Math.PI;
        var phase2 = random.NextDouble() * 2 * Math.PI;

        double RidgeY(double screenX)
        {
            var wave = screenX / tile * 2 * Math.PI;
            // y grows downward, so a larger amplitude term lifts the ridge higher.
            return height - baseHeight - amplitude * (0.65 * Math.Sin(waves1 * wave + phase1) + 0.35 * Math.Sin(waves2 * wave + phase2));
        }

        var trees = new List<(double X, double Height)>();
        if (treeHeight > 0)
        {
            // With treeHeight 20, steps run 4.4 to 14.4 and trees stand 11 to 29 tall.
            var at = random.NextDouble() * 12;
            while (at < tile - 6)
            {
                trees.Add((at, treeHeight * (0.55 + random.NextDouble() * 0.9)));
                at += treeHeight * 0.22 + random.NextDouble() * treeHeight * 0.5;
            }
        }

        var geometry = new StreamGeometry { FillRule = FillRule.Nonzero };
        using (var context = geometry.Open())
        {
            var width = tile * tiles;
            context.BeginFigure(new Point(0, height), isFilled: true, isClosed: true);
            // If the width is not a multiple of RidgeStep the last sample falls short (a width of
            // 100 ends at 96), and the next line drops to the bottom-right corner.
            for (var screenX = 0.0; screenX <= width; screenX += RidgeStep)
                context.LineTo(new Point(screenX, RidgeY(screenX)), isStroked: false, isSmoothJoin: false);
            context.LineTo(new Point(width, height), isStroked: false, isSmoothJoin: false);
            // Trees sit 3 below the ridge so their trunks sink into the hill.
            for (var n = 0; n < tiles; n++)
                foreach (var (atX, tall) in trees)
                    AddSpruce(context, n * tile + atX, RidgeY(atX) + 3, tall);
        }
        geometry.Freeze();
        return geometry;
    }

    // A spruce border standing along a road's edge: one tile of it, repeated over the tiles.
    public static Geometry BuildSpruceRow(double tile, int tiles, double height, double treeHeight, double minimumGap, double maximumGap, int seed)
    {
        var random = new Random(seed);
        var trees = new List<(double X, double Height)>();
        // With gaps of 10 and 30 each step is 10 to 30; planting stops half a minimum gap before
        // the tile ends.
        for (var at = minimumGap * random.NextDouble(); at < tile - minimumGap / 2; at += minimumGap + random.NextDouble() * (maximumGap - minimumGap))
        {
            trees.Add((at, treeHeight * (0.7 + random.NextDouble() * 0.6)));
            if (random.NextDouble() < 0.4) // a smaller one now and then, set a little aside
                trees.Add((at + treeHeight * 0.3, treeHeight * (0.5 + random.NextDouble() * 0.4)));
        }

        var geometry = new StreamGeometry { FillRule = FillRule.Nonzero };
        using (var context = geometry.Open())
            for (var n = 0; n < tiles; n++)
                foreach (var (atX, tall) in trees)
                    AddSpruce(context, n * tile + atX, height + 4, tall);
        geometry.Freeze();
        return geometry;
    }

    // Three tapering tiers over a trunk, sat on a ground line (y down).
    private static void AddSpruce(StreamGeometryContext context, double x, double ground, double tall)
    {
        // With tall 20 the tiers span ground-20 to ground-10.8, ground-15.2 to ground-6 and
        // ground-10.4 to ground-1.2, with half-widths of about 3.5, 5.9 and 8.4.
        var baseWidth = tall * 0.44;
        for (var tier = 0; tier < 3; tier++)
        {
            var top = ground - tall + tier * tall * 0.24;
            var bottom = top + tall * 0.46;
            var halfWidth = baseWidth * (0.42 + 0.29 * tier) / 2 * 1.9;
            context.BeginFigure(new Point(x, top), isFilled: true, isClosed: true);
            context.LineTo(new Point(x + halfWidth, bottom), isStroked: false, isSmoothJoin: false);
            context.LineTo(new Point(x - halfWidth, bottom), isStroked: false, isSmoothJoin: false);
        }
        // The trunk runs from a tenth of the height above the ground line to 2 below it.
        context.BeginFigure(new Point(x - 1.2, ground - tall * 0.1), isFilled: true, isClosed: true);
        context.LineTo(new Point(x + 1.2, ground - tall * 0.1), isStroked: false, isSmoothJoin: false);
        context.LineTo(new Point(x + 1.2, ground + 2), isStroked: false, isSmoothJoin: false);
        context.LineTo(new Point(x - 1.2, ground + 2), isStroked: false, isSmoothJoin: false);
    }

    // Tiny scattered stars: center, radius and opacity of each.
    public static IEnumerable<(Point Center, double Radius, double Opacity)> Scatter(int count, double width, double height, int seed)
    {
        // The Random is created inside the iterator, so every enumeration replays the same stars.
        var random = new Random(seed);
        for (var index = 0; index < count; index++)
            yield return (new Point(random.NextDouble() * width, random.NextDouble() * height),
                0.8 + random.NextDouble() * 1.4, 0.25 + random.NextDouble() * 0.6);
    }
}
