/*
 * Viewbox whose single child is a small vector drawing, rebuilt from scratch by Draw whenever
 * State changes and then scaled uniformly. Draw dispatches on the State string: an ordinal "book"
 * prefix builds a 40 by 34 canvas through Book. The two permit states build a 26 by 22 canvas
 * through Permit, and anything else collapses the control. The drawings share static frozen
 * brushes and faded copies made by Faded.
 */
using System.Windows;

using System.Windows.Controls;

using System.Windows.Media;

using System.Windows.Shapes;



namespace EvsaNex.App.Controls;



// Repère d'état : carnet (book-*) ou permis (permit-valid / permit-suspended) ;

// tout autre état masque l'icône.

public sealed class MarkIcon : Viewbox

{

    /// <summary>
    /// The default is "book-none". The change callback does not fire for the default, which is why
    /// the constructor calls Draw as well.
    /// </summary>
    public static readonly DependencyProperty StateProperty = DependencyProperty.Register(

        nameof(State), typeof(string), typeof(MarkIcon),

        new PropertyMetadata("book-none", (DependencyObject d, DependencyPropertyChangedEventArgs _) => ((MarkIcon)d).Draw()));



    public string State { get => (string)GetValue(StateProperty); set => SetValue(StateProperty, value); }



    // Traits du carnet en encre profonde sur la pastille colorée ; le permis prend la couleur de son état.

    private static readonly Brush Deep = Freeze(new SolidColorBrush(Color.FromRgb(6, 11, 22)));



    private static readonly Brush Ok = Freeze(new SolidColorBrush(Color.FromRgb(91, 214, 140)));

    private static readonly Brush Orange = Freeze(new SolidColorBrush(Color.FromRgb(255, 138, 31)));

    private static readonly Brush Tail = Freeze(new SolidColorBrush(Color.FromRgb(255, 75, 58)));

    private static readonly Brush Info = Freeze(new SolidColorBrush(Color.FromRgb(127, 147, 184)));



    private static Brush Freeze(SolidColorBrush brush)

    {

        brush.Freeze();

        return brush;

    }



    /// <summary>
    /// A frozen brush cannot be changed, so the opacity goes on a clone, which is then frozen too.
    /// The shared original keeps full opacity.
    /// </summary>
    private static Brush Faded(Brush brush, double opacity)

    {

        Brush clone = brush.Clone();

        clone.Opacity = opacity;

        clone.Freeze();

        return clone;

    }



    public MarkIcon()

    {

        Stretch = Stretch.Uniform;

        StretchDirection = StretchDirection.Both;

        // Not hit-testable, so clicks and hover reach whatever lies beneath.
        IsHitTestVisible = false;

        Draw();

    }



    private void Draw()

    {

        string state = State ?? string.Empty;

        // Any string with this prefix qualifies, including unknown ones such as "book-x", which
        // Book fills with Info and marks with the cross.
        if (state.StartsWith("book", System.StringComparison.Ordinal))

        {

            Visibility = Visibility.Visible;

            Child = Book(state);

            return;

        }

        if (state is "permit-valid" or "permit-suspended")

        {

            Visibility = Visibility.Visible;

            Child = Permit(state == "permit-valid");

            return;

        }



        // Null or any other string hides the control and drops the previous drawing.
        Visibility = Visibility.Collapsed;

        Child = null;

    }



    private static Path Line(string data, Brush stroke, double thickness, bool round = true)

    {

        return new Path

        {

            Data = Geometry.Parse(data),

            Stroke = stroke,

            StrokeThickness = thickness,

            StrokeStartLineCap = round ? PenLineCap.Round : PenLineCap.Flat,

            StrokeEndLineCap = round ? PenLineCap.Round : PenLineCap.Flat,

            StrokeLineJoin = PenLineJoin.Round,

        };

    }



    private static Canvas Book(string state)

    {

        // Only "book-none" gets the outline-only shape; every other book state is filled.
        bool open = state == "book-none";

        Brush colour = state switch

        {

            "book-green" => Ok,

            "book-orange" => Orange,

            "book-red" => Tail,

            _ => Info,

        };



        var board = new Canvas { Width = 40, Height = 34 };

        board.Children.Add(new Path

        {

            Data = Geometry.Parse("M2,4 C8,2 14,3 20,7 C26,3 32,2 38,4 L38,30 C32,28 26,29 20,32 C14,29 8,28 2,30 Z"),

            Fill = open ? Brushes.Transparent : colour,

            Stroke = colour,

            StrokeThickness = 2,

            StrokeLineJoin = PenLineJoin.Round,

        });

        // The open shape gets only a short Info stroke, without the inner lines or state mark.
        if (open)

        {

            board.Children.Add(Line("M25,17 L33,17", Info, 2.2));

            return board;

        }



        // Flat caps keep this line ending exactly at the outline points (20,7) and (20,32).
        board.Children.Add(Line("M20,7 L20,32", Faded(Deep, 0.55), 1.6, round: false));

        board.Children.Add(Line("M6,11 L16,12.5 M6,16 L16,17.5 M6,21 L14,22", Faded(Deep, 0.45), 1.5));

        switch (state)

        {

            case "book-green":

                board.Children.Add(Line("M24.5,17 L28,20.5 L34,13.5", Deep, 3));

                break;

            case "book-orange":

                // No Canvas position is set, so Margin places the circle at 23.8, 11.8 in canvas
                // units.
                board.Children.Add(new Ellipse { Width = 10.4, Height = 10.4, Stroke = Deep, StrokeThickness = 2.4, Margin = new Thickness(23.8, 11.8, 0, 0) });

                board.Children.Add(Line("M29,14 L29,17.4 L31.2,18.6", Deep, 2.2));

                break;

            // Covers "book-red" and any unrecognised book state.
            default:

                board.Children.Add(Line("M25,13 L33,21 M33,13 L25,21", Deep, 3));

                break;

        }

        return board;

    }



    private static Canvas Permit(bool valid)

    {

        Brush colour = valid ? Ok : Tail;

        // The card fill is the state colour at 16% opacity.
        Brush wash = Faded(colour, 0.16);

        var card = new Canvas { Width = 26, Height = 22 };

        card.Children.Add(new Rectangle { Width = 23, Height = 16, RadiusX = 1.5, RadiusY = 1.5, Fill = wash, Stroke = colour, StrokeThickness = 1.8, Margin = new Thickness(1.5, 3, 0, 0) });

        card.Children.Add(new Rectangle { Width = 6, Height = 8, Stroke = colour, StrokeThickness = 1.6, Margin = new Thickness(4.5, 7, 0, 0) });

        card.Children.Add(Line("M13.5,8.5 H21 M13.5,12 H19.5 M13.5,15 H17.5", colour, 1.6));

        if (!valid)

        {

            // Only the suspended permit gets the corner-to-corner diagonal across the card.
            card.Children.Add(Line("M3,21 L21,3", Tail, 2.4));

        }

        return card;

    }

}
