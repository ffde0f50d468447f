/*
 * Draws a horizontal bar whose coloured fill width follows the animated Shown value, while callers
 * set only Fraction and Level. A change to Fraction, or the control becoming visible, goes through
 * Travel. Travel either animates Shown with Motion.Tween or, when motion is off or StaysStill is
 * set, assigns it directly. Shown is registered with AffectsRender, so every animation tick
 * re-runs OnRender.
 */
using System;

using System.Windows;

using System.Windows.Media;

using System.Windows.Media.Animation;



using EvsaNex.App.ViewModels;



namespace EvsaNex.App.Controls;



// Jauge de base : une barre de fond, un remplissage coloré.

// À l'affichage, le remplissage part de zéro ; ensuite il se déplace quand la valeur change.

public sealed class GaugeBar : FrameworkElement

{

    /// <summary>
    /// Target fill, expected in 0..1. Changes go to OnFractionChanged instead of redrawing
    /// directly, so the fill moves rather than jumping.
    /// </summary>
    public static readonly DependencyProperty FractionProperty = DependencyProperty.Register(

        nameof(Fraction), typeof(double), typeof(GaugeBar),

        new FrameworkPropertyMetadata(0.0, OnFractionChanged));



    /// <summary>
    /// Fill actually drawn. It is only written through Travel, either by an animation or by direct
    /// assignment.
    /// </summary>
    public static readonly DependencyProperty ShownProperty = DependencyProperty.Register(

        nameof(Shown), typeof(double), typeof(GaugeBar),

        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));



    /// <summary>
    /// Chooses the fill brush through JournalPaint.For. A level change recolours at once, without
    /// animation.
    /// </summary>
    public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(

        nameof(Level), typeof(GaugeLevel), typeof(GaugeBar),

        new FrameworkPropertyMetadata(GaugeLevel.Good, FrameworkPropertyMetadataOptions.AffectsRender));



    public double Fraction { get => (double)GetValue(FractionProperty); set => SetValue(FractionProperty, value); }



    public double Shown { get => (double)GetValue(ShownProperty); set => SetValue(ShownProperty, value); }



    public GaugeLevel Level { get => (GaugeLevel)GetValue(LevelProperty); set => SetValue(LevelProperty, value); }



    // Quand StaysStill est vrai, le remplissage prend sa valeur sans animation.

    public static readonly DependencyProperty StaysStillProperty = DependencyProperty.Register(

        nameof(StaysStill), typeof(bool), typeof(GaugeBar), new PropertyMetadata(false));



    public bool StaysStill { get => (bool)GetValue(StaysStillProperty); set => SetValue(StaysStillProperty, value); }



    public GaugeBar()

    {

        // Default height as a local value, so a Height set in markup replaces it.
        Height = 10;

        IsVisibleChanged += (_, change) =>

        {

            if (change.NewValue is true)

            {

                // Every appearance restarts from 0, whatever Shown held before, over twice the
                // Motion.Panel duration.
                Travel(0, Fraction, Motion.Panel + Motion.Panel);

            }

        };

    }



    private static void OnFractionChanged(DependencyObject target, DependencyPropertyChangedEventArgs change)

    {

        var bar = (GaugeBar)target;

        // While hidden, the new Fraction is only stored, and the next appearance animates from 0
        // to it.
        if (bar.IsVisible)

        {

            // During a running animation Shown returns the current animated value, so a change
            // mid-flight continues from where the fill is instead of snapping back.
            bar.Travel(bar.Shown, (double)change.NewValue, Motion.State);

        }

    }



    private void Travel(double from, double to, TimeSpan duration)

    {

        if (!Motion.Enabled || StaysStill)

        {

            // Removes any running animation first, or it would keep overriding the value assigned
            // next.
            BeginAnimation(ShownProperty, null);

            Shown = to;

            return;

        }



        BeginAnimation(ShownProperty, Motion.Tween(from, to, duration, Motion.Out));

    }



    protected override void OnRender(DrawingContext context)

    {

        context.DrawRectangle(JournalPaint.Brush("NightDeepBrush"), null, new Rect(0, 0, ActualWidth, ActualHeight));

        // Clamped to the track: at width 200, Shown 0.4 draws 80 wide, 1.3 draws 200, and a
        // negative value draws nothing.
        context.DrawRectangle(JournalPaint.For(Level), null, new Rect(0, 0, ActualWidth * Math.Clamp(Shown, 0, 1), ActualHeight));

    }

}
