/*
 * Gives the staff panel its rows: text lines that may open a public item, and company rows styled
 * with a colour and an emblem. CompanyLook turns colour and emblem ids into WPF brushes and
 * geometries. It freezes each one and caches it by id under one lock, so later rows reuse the same
 * instance.
 */
using System.Windows.Input;
using System.Windows.Media;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed record StaffLine(string Text, string? PublicId, ICommand? OpenCommand)
{
    /// <summary>
    /// A line can open only when it has both a public id and a command.
    /// </summary>
    public bool CanOpen => PublicId is not null && OpenCommand is not null;
}

public sealed class StaffCompanyRow(CompanySummary company, string text, IReadOnlyList<StaffActionRow> actions)
{
    public CompanySummary Company { get; } = company;
    public string Text { get; } = text;
    /// <summary>
    /// Both look-ups go back to the CompanyLook cache each time they are read.
    /// </summary>
    public Brush Brush => CompanyLook.BrushOf(Company.Colour);
    public Geometry? Shape => CompanyLook.EmblemOf(Company.Emblem);
    public bool HasShape => Shape is not null;
    public IReadOnlyList<StaffActionRow> Actions { get; } = actions;
}

public static class CompanyLook
{
    private static readonly Dictionary<string, Brush> Brushes = [];
    private static readonly Dictionary<string, Geometry> Shapes = [];
    private static readonly Lock Gate = new();
    /// <summary>
    /// This grey is returned whenever the colour id resolves to nothing.
    /// </summary>
    public static Brush NoColour { get; } = Frozen(new SolidColorBrush(Color.FromRgb(169, 182, 204)));

    public static Brush BrushOf(string? colourId)
    {
        var colour = CompanyIdentity.ColourOf(colourId);
        if (colour is null) return NoColour;
        lock (Gate)
        {
            if (!Brushes.TryGetValue(colour.Id, out var brush))
            {
                // Parsed from the colour's hex text once per colour id, then frozen and stored.
                brush = Frozen(new SolidColorBrush((Color)ColorConverter.ConvertFromString(colour.Hex)));
                Brushes[colour.Id] = brush;
            }
            return brush;
        }
    }

    public static Geometry? EmblemOf(string? emblemId)
    {
        if (CompanyIdentity.EmblemOf(emblemId) is not { } emblem) return null;
        lock (Gate)
        {
            if (!Shapes.TryGetValue(emblem.Id, out var shape))
            {
                // The "F0" prefix sets the even-odd fill rule on the emblem path before parsing.
                shape = Geometry.Parse($"F0 {emblem.Path}");
                shape.Freeze();
                Shapes[emblem.Id] = shape;
            }
            return shape;
        }
    }

    private static Brush Frozen(SolidColorBrush brush)
    {
        // Freezing makes the brush read-only, and a frozen brush can be shared across threads and
        // by many rows.
        brush.Freeze();
        return brush;
    }
}
