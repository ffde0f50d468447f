/*
 * Describes one vehicle of the road scene: the element that draws it, the two translate transforms
 * that slide it along and bob it, and the traits it was made with, all fixed at construction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EvsaNex.Core.Art;

namespace EvsaNex.App.Art;

public sealed class RoadVehicle(
    FrameworkElement element, TranslateTransform position, TranslateTransform hop,
    RoadVehicleKind kind, bool isFar, double scale, double speed, Color body, Color trailer,
    double restingX, double artLength, double artHeight, double offset = 0)
{
    public FrameworkElement Element { get; } = element;
    public TranslateTransform Position { get; } = position;
    public TranslateTransform Hop { get; } = hop;
    public RoadVehicleKind Kind { get; } = kind;
    public bool IsFar { get; } = isFar;
    public double Scale { get; } = scale;
    public double Speed { get; } = speed;
    public Color Body { get; } = body;
    public Color Trailer { get; } = trailer;
    public double RestingX { get; } = restingX;
    public double ArtLength { get; } = artLength;
    public double ArtHeight { get; } = artHeight;
    /// <summary>
    /// Length and X are worked out on each read, so X follows the live transform; Position.X 100
    /// with Offset 12 gives 112.
    /// </summary>
    public double Length => ArtLength * Scale;
    public double Offset { get; } = offset;
    public double X => Position.X + Offset;
}
