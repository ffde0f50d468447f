using System;
using System.Collections.Generic;

namespace EvsaNex.Core.Tutorial;

/// <summary>
/// One labelled mini-bar under a screen's text.
/// </summary>
/// <param name="Label">Literal label, already in the tour's language.</param>
/// <param name="Value">Literal value the UI shows after the bar.</param>
/// <param name="Fraction">Filled share of the bar's width, between 0 and 1.</param>
public sealed record TutorialBar(string Label, string Value, double Fraction);

/// <summary>
/// One numbered line of a screen's guided procedure.
/// </summary>
/// <param name="Heading">Literal heading, already in the tour's language.</param>
/// <param name="Body">Literal explanation, already in the tour's language.</param>
public sealed record TutorialStep(string Heading, string Body);

/// <summary>
/// One tip of the Home screen's list.
/// </summary>
/// <param name="Heading">Literal heading, already in the current language.</param>
/// <param name="Text">Literal explanation, already in the current language.</param>
public sealed record HomeTip(string Heading, string Text);

/// <summary>
/// One screen of the guided tour: a position, an identifier, the literal texts in the
/// language the player chose, a picture and optional mini-bars.
/// </summary>
/// <param name="Rank">Zero-based position of the screen.</param>
/// <param name="Id">Stable identifier, independent from the language.</param>
/// <param name="Title">Literal title, already in the tour's language.</param>
/// <param name="Text">Literal body, already in the tour's language.</param>
/// <param name="PointsAt">Literal text telling the player which element the screen is about, already in the tour's language, or null when the screen points at nothing.</param>
/// <param name="PointsAtLabel">Literal label the UI shows above <paramref name="PointsAt"/>, already in the tour's language, or null with it.</param>
/// <param name="Art">The picture shown with the screen.</param>
/// <param name="ArtDescription">Literal description of the picture for assistive technology, already in the tour's language.</param>
/// <param name="Bars">Literal mini-bars under the text, or the empty sequence.</param>
public sealed record TutorialScreen(
    int Rank,
    string Id,
    string Title,
    string Text,
    string? PointsAt,
    string? PointsAtLabel,
    TutorialArt Art,
    string ArtDescription,
    IReadOnlyList<TutorialBar> Bars)
{
    /// <summary>The screen's ordered procedure, or the empty sequence when it makes none.</summary>
    public IReadOnlyList<TutorialStep> Steps { get; init; } = Array.Empty<TutorialStep>();
}
