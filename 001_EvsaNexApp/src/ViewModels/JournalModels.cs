using System.Collections.Generic;
using EvsaNex.App.Services;
using EvsaNex.Core;

namespace EvsaNex.App.ViewModels;

/// <summary>One label/value row rendered in the structured trip grid.</summary>
public sealed record FigureRow(string Label, string Value);

/// <summary>
/// One trip, led by its route and outcome, with two labelled grids:
/// Essentials and Details.
/// </summary>
public sealed record TripCard(
    string Route,
    string Detail,
    string Outcome,
    ChipTone Tone,
    IReadOnlyList<FigureRow> Essentials,
    IReadOnlyList<FigureRow> Details);

/// <summary>
/// One day in the week ladder.
/// </summary>
public sealed record WeekDayCell(
    long Day,
    string Name,
    string Number,
    string Driving,
    bool HasData,
    bool IsToday,
    bool IsSelected,
    bool IsFuture);
