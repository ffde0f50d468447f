/*
 * Custom panel that stacks children top to bottom, giving each the full width and its own desired
 * height, and stops after Max of them. MeasureOverride measures only the first Max children and
 * sums their heights. ArrangeOverride stacks the same children at running y offsets and gives the
 * rest an empty rectangle. Changing Max triggers a new measure pass.
 */
using System;

using System.Windows;

using System.Windows.Controls;



namespace EvsaNex.App.Controls;



// Empile ses enfants dans l'ordre, au plus Max.

// Mesure et place Max enfants ; les suivants reçoivent un rectangle vide.

public sealed class LimitedStackPanel : Panel

{

    public static readonly DependencyProperty MaxProperty = DependencyProperty.Register(

        nameof(Max), typeof(int), typeof(LimitedStackPanel), new FrameworkPropertyMetadata(10, FrameworkPropertyMetadataOptions.AffectsMeasure));



    public int Max { get => (int)GetValue(MaxProperty); set => SetValue(MaxProperty, value); }



    protected override Size MeasureOverride(Size availableSize)

    {

        var desired = new Size(0, 0);

        int measured = 0;



        foreach (UIElement child in InternalChildren)

        {

            // Later children are never measured. With Max 2 and heights 30, 40 and 50 the desired
            // height is 70, and Max 0 or below gives 0 by 0.
            if (measured >= Max)

            {

                break;

            }



            child.Measure(new Size(availableSize.Width, double.PositiveInfinity));

            desired.Width = Math.Max(desired.Width, child.DesiredSize.Width);

            desired.Height += child.DesiredSize.Height;

            measured += 1;

        }



        return desired;

    }



    protected override Size ArrangeOverride(Size finalSize)

    {

        double y = 0;

        int arranged = 0;



        foreach (UIElement child in InternalChildren)

        {

            if (arranged >= Max)

            {

                // Overflow children still need an arrange call, so they get a zero-size rect and
                // take no space.
                child.Arrange(new Rect());

                continue;

            }



            child.Arrange(new Rect(0, y, finalSize.Width, child.DesiredSize.Height));

            y += child.DesiredSize.Height;

            arranged += 1;

        }



        return finalSize;

    }

}
