/*
 * WrapPanel of round cells that Rebuild regenerates whenever Points, Maximum or LampSize changes.
 * The first Points cells are filled and numbered, and the remaining cells hold a cross. Rebuild
 * records each cross container in _stamps, and Stamp animates exactly those containers, so Stamp
 * only sees the cells of the latest Rebuild. Stamp runs when the control becomes visible and at
 * the end of any Rebuild done while visible.
 */
using System;

using System.Collections.Generic;

using System.Globalization;

using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;

using System.Windows.Media.Animation;

using System.Windows.Shapes;



namespace EvsaNex.App.Controls;



// Douze cases ; les points acquis sont remplis et numérotés,

// les autres portent une croix posée comme un sceau.

public sealed class PermitPoints : WrapPanel

{

    public static readonly DependencyProperty PointsProperty = DependencyProperty.Register(

        nameof(Points), typeof(int), typeof(PermitPoints), new PropertyMetadata(0, (points, _) => ((PermitPoints)points).Rebuild()));



    public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(

        nameof(Maximum), typeof(int), typeof(PermitPoints), new PropertyMetadata(12, (points, _) => ((PermitPoints)points).Rebuild()));



    public static readonly DependencyProperty LampSizeProperty = DependencyProperty.Register(

        nameof(LampSize), typeof(double), typeof(PermitPoints), new PropertyMetadata(34.0, (points, _) => ((PermitPoints)points).Rebuild()));



    public int Points { get => (int)GetValue(PointsProperty); set => SetValue(PointsProperty, value); }



    public int Maximum { get => (int)GetValue(MaximumProperty); set => SetValue(MaximumProperty, value); }



    public double LampSize { get => (double)GetValue(LampSizeProperty); set => SetValue(LampSizeProperty, value); }



    /// <summary>
    /// Cross containers of the unlit cells only, in cell order. Each Rebuild clears and refills it.
    /// </summary>
    private readonly List<FrameworkElement> _stamps = [];



    public PermitPoints()

    {

        // Le sceau frappe les cases vides à chaque affichage de la vue.

        IsVisibleChanged += (_, change) =>

        {

            if (change.NewValue is true)

            {

                Stamp();

            }

        };

        // Builds the default twelve cells. The control is not visible yet, so nothing is stamped
        // here.
        Rebuild();

    }



    private void Rebuild()

    {

        Children.Clear();
        _stamps.Clear();

        double size = LampSize;



        // A Maximum of 0 or less creates no cells.
        for (int index = 0; index < Maximum; index += 1)

        {

            // Example: Points 9 and Maximum 12 give lit cells numbered 1 to 9 and three crosses.
            // Points above Maximum lights every cell, and 0 or below lights none.
            bool lit = index < Points;

            // The right and bottom margins of 20% of size space the cells as they wrap, 6.8 px at
            // the default 34.
            var point = new Grid

            {

                Width = size,

                Height = size,

                Margin = new Thickness(0, 0, size * 0.2, size * 0.2),

            };



            point.Children.Add(new Ellipse

            {

                Fill = lit ? JournalPaint.Brush("SodiumBrush") : Brushes.Transparent,

                Stroke = lit ? JournalPaint.Brush("SodiumBrush") : JournalPaint.Brush("LineBrush"),

                StrokeThickness = 2,

            });



            if (lit)

            {

                // Chiffre dans la police d'affichage.

                point.Children.Add(new TextBlock

                {

                    Text = (index + 1).ToString(CultureInfo.InvariantCulture),

                    FontFamily = (FontFamily)Application.Current.FindResource("DisplayFont"),

                    FontWeight = FontWeights.ExtraBold,

                    FontSize = size * 0.5,

                    Foreground = JournalPaint.Brush("NightDeepBrush"),

                    HorizontalAlignment = HorizontalAlignment.Center,

                    VerticalAlignment = VerticalAlignment.Center,

                });

            }

            else

            {

                // Case vide : croix tracée à l'échelle de la case.

                var mark = new Path

                {

                    Data = Geometry.Parse("M 0.26,0.26 L 0.74,0.74 M 0.74,0.26 L 0.26,0.74"),

                    Stretch = Stretch.None,

                    Stroke = JournalPaint.Brush("SignalBrush"),

                    StrokeThickness = 0.11,

                    StrokeStartLineCap = PenLineCap.Round,

                    StrokeEndLineCap = PenLineCap.Round,

                    RenderTransform = new ScaleTransform(size, size),

                };

                // Conteneur centré : le sceau s'anime autour de son milieu.

                var drawn = new Grid { RenderTransformOrigin = new Point(0.5, 0.5) };

                // The cross is drawn in a unit square and scaled by size, stroke included, so at
                // 34 the stroke is 0.11 × 34 ≈ 3.7 px. Stretch None and a render transform leave
                // layout untouched.
                drawn.Children.Add(mark);

                point.Children.Add(drawn);

                // Only unlit cells are registered for stamping.
                _stamps.Add(drawn);

            }



            Children.Add(point);

        }



        // The new elements have no animation yet, so a rebuild while visible stamps them at once.
        if (IsVisible)

        {

            Stamp();

        }

    }



    // Le sceau tombe : fondu et échelle de 2,4 à 1, décalés d'une case à l'autre.

    private void Stamp()

    {

        // With motion off nothing is animated, and the crosses keep their current look.
        if (!Motion.Enabled)

        {

            return;

        }



        for (int index = 0; index < _stamps.Count; index += 1)

        {

            // Delays count unlit cells, not all cells: the fourth cross (index 3) starts at
            // Motion.Panel + 6 × Motion.Stagger.
            TimeSpan begin = Motion.Panel + (Motion.Stagger * 2 * index);

            // A fresh transform each run, so the scale restarts from 2.4 instead of continuing an
            // earlier run.
            var scale = new ScaleTransform(1, 1);

            _stamps[index].RenderTransform = scale;

            // A local opacity of 0 keeps the cross hidden until its delayed fade begins.
            _stamps[index].Opacity = 0;

            _stamps[index].BeginAnimation(OpacityProperty, Motion.Tween(0, 1, Motion.Micro, Motion.Out, begin));



            // One animation object drives both axes, so the cross shrinks uniformly.
            DoubleAnimation fall = Motion.Tween(2.4, 1, Motion.State, Motion.In, begin);

            scale.BeginAnimation(ScaleTransform.ScaleXProperty, fall);

            scale.BeginAnimation(ScaleTransform.ScaleYProperty, fall);

        }

    }

}
