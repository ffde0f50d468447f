namespace EvsaNex.Core.A2S;

/// <summary>
/// A rolling window of recent player counts, kept in memory for the session,
/// from which a small graph can be drawn.
/// </summary>
public sealed class PresenceHistory
{
    private int _capacity;
    private readonly Queue<int?> _samples;

    public PresenceHistory(int capacity)
    {
        _capacity = capacity;
        _samples = new Queue<int?>();
    }

    /// <summary>The samples, oldest first; null where a poll failed.</summary>
    public IReadOnlyCollection<int?> Samples => _samples;

    /// <summary>Replaces the samples with the given ones, keeping at most the capacity.</summary>
    public void Reset(IEnumerable<int?> samples)
    {
        _samples.Clear();
        foreach (var sample in samples)
            Add(sample);
    }

    /// <summary>Adds a sample, dropping the oldest beyond the capacity. Null marks a failed poll.</summary>
    public void Add(int? playerCount)
    {
        _samples.Enqueue(playerCount);

        // A capacity of zero or less leaves the queue empty after every add.
        while (_samples.Count > _capacity)
            _samples.Dequeue();
    }

    /// <summary>
    /// The samples as points in a width by height area, newest at the right
    /// edge and the height measured downwards. The vertical scale is the larger
    /// of <paramref name="scaleMax"/> and the highest sample, never below one;
    /// failed polls are drawn as zero.
    /// </summary>
    public IReadOnlyList<(double X, double Y)> ToPoints(double width, double height, int scaleMax)
    {
        var points = new List<(double X, double Y)>(_samples.Count);
        // Points are spaced for a full window. With a capacity of 5 and width 100 the gap is 25.
        double gap = _capacity > 1 ? width / (_capacity - 1) : 0;
        // A partly filled window starts to the right. With 2 of 5 samples the first point is at
        // index 3, so x is 75.
        int position = _capacity - _samples.Count;
        // Max over nullable ints ignores nulls. It returns null when the queue is empty or holds
        // only nulls, which falls back to 0 and then to a scale of 1.
        int max = Math.Max(1, Math.Max(scaleMax, _samples.Max() ?? 0));

        foreach (var sample in _samples)
            points.Add((position++ * gap, height - height * (sample ?? 0) / max));

        return points;
    }
}
