/*
 * Names a fixed set of road gags and schedules them. RoadGags maps each gag to a lookup name and
 * lists the five that can be drawn at random. RoadGagDirector draws delays from RoadGagTiming and
 * picks a scene other than the last one begun. It holds the playing gag in Current until End, and
 * hands out cue lines without repeating one back to back.
 */
using System.Diagnostics.CodeAnalysis;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Art;

/// <summary>How often the road is interrupted.</summary>
public sealed record RoadGagTiming(
    TimeSpan FirstMin, TimeSpan FirstMax, TimeSpan GapMin, TimeSpan GapMax)
{
    /// <summary>
    /// The defaults put the first gag 2.5 to 5 minutes in and later ones 4 to 9 minutes apart.
    /// </summary>
    public static RoadGagTiming Default { get; } = new(
        FirstMin: TimeSpan.FromMinutes(2.5), FirstMax: TimeSpan.FromMinutes(5),
        GapMin: TimeSpan.FromMinutes(4), GapMax: TimeSpan.FromMinutes(9));
}

public sealed record GagLine(GagCue Cue, string Text);

public static class RoadGags
{
    /// <summary>
    /// Lowercase names that Parse matches and NameOf returns; NameOf throws for a gag with no
    /// entry.
    /// </summary>
    private readonly static Dictionary<RoadGag, string> Names = new()
    {
        [RoadGag.FenderBender] = "accrochage",
        [RoadGag.TowAway] = "remorquage",
        [RoadGag.MooseCrossing] = "orignal",
        [RoadGag.Jackknife] = "embardee",
        [RoadGag.SpeedTrap] = "controle",
        [RoadGag.LampPost] = "lampadaire",
        [RoadGag.LostTrailer] = "remorque",
        [RoadGag.Honk] = "klaxon",
    };

    /// <summary>
    /// PickScene draws only from these five, so the other named gags are never chosen at random.
    /// </summary>
    public static IReadOnlyList<RoadGag> Random { get; } =
    [
        RoadGag.FenderBender,
        RoadGag.TowAway,
        RoadGag.MooseCrossing,
        RoadGag.Jackknife,
        RoadGag.SpeedTrap,
    ];

    public static string NameOf(RoadGag gag) => Names[gag];

    public static RoadGag? Parse(string name)
    {
        foreach (var (gag, n) in Names)
        {
            // A null name never matches, so Parse returns null; whitespace and case are ignored,
            // so " Klaxon " gives Honk.
            if (string.Equals(n, name?.Trim(), StringComparison.OrdinalIgnoreCase))
            {
                return gag;
            }
        }

        return null;
    }

    public static IEnumerable<string> AllNames => Names.Values;
}

public sealed partial class RoadGagDirector
{
    private Random _random;

    private RoadGagTiming _timing;

    private IReadOnlyList<GagLine> _lines;

    private readonly Dictionary<GagCue, string> _lastLine = [];

    public RoadGag? Current { get; private set; }

    /// <summary>
    /// The gag <see cref="TryBegin" /> took last, so the next pick cannot be the same one.
    /// </summary>
    private RoadGag? _lastScene;

    /// <summary>
    /// Whether a wait has already been spent.
    /// </summary>
    private bool _hasWaited;

    public RoadGagDirector(Random random, RoadGagTiming timing, IReadOnlyList<GagLine> lines)
    {
        _random = random;
        _timing = timing;
        _lines = lines;
    }

    public RoadGagDirector()
        : this(System.Random.Shared, RoadGagTiming.Default, Messages.RoadGagLines)
    {
    }

    /// <summary>How long until the next gag, first one included.</summary>
    public TimeSpan NextDelay()
    {
        // The first call draws from the First range and every later call from the Gap range.
        var (min, max) = _hasWaited ? (_timing.GapMin, _timing.GapMax) : (_timing.FirstMin, _timing.FirstMax);
        _hasWaited = true;

        // The delay is uniform within [min, max). With the defaults and a draw of 0.4, the first
        // delay is 2.5 + 2.5 × 0.4 = 3.5 minutes.
        return min + (max - min) * _random.NextDouble();
    }

    /// <summary>
    /// A scene the last one was not.
    /// </summary>
    public RoadGag PickScene()
    {
        // The last begun scene is excluded, leaving four of the five; before any TryBegin nothing
        // is excluded.
        var candidates = RoadGags.Random.Where(gag => gag != _lastScene).ToList();
        return candidates[_random.Next(candidates.Count)];
    }

    /// <summary>
    /// Takes the slot for a scene, or declines while one is playing.
    /// </summary>
    public bool TryBegin(RoadGag gag)
    {
        if (IsPlaying)
        {
            return false;
        }

        Current = gag;
        _lastScene = gag;
        return true;
    }

    /// <summary>
    /// _lastScene is kept, so the next PickScene still avoids this gag.
    /// </summary>
    public void End() => Current = null;

    public string Line(GagCue cue)
    {
        var lines = _lines.Where(line => line.Cue == cue).Select(line => line.Text).ToList();
        if (lines.Count == 0)
        {
            return "…";
        }

        // A cue with a single line may repeat it; with several lines, the one given last for that
        // cue is dropped before the draw.
        var candidates = lines.Count > 1 && _lastLine.TryGetValue(cue, out var last)
            ? lines.Where(text => text != last).ToList()
            : lines;
        var picked = candidates[_random.Next(candidates.Count)];
        _lastLine[cue] = picked;

        return picked;
    }
}
