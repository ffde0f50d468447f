using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaNex.Core.Audio;

/// <summary>Shuffled rounds over the songs: each round plays every song once
/// in random order. A song added while a round is pending is inserted at a
/// random place among the songs still to play.</summary>
public sealed class MusicPlaylist(int count, Random random)
{
    /// <summary>
    /// There must be at least one song, so a round is never empty and Dequeue cannot fail.
    /// </summary>
    private int _count = count > 0 ? count : throw new ArgumentOutOfRangeException(nameof(count));
    private readonly Random _random = random;
    private readonly Queue<int> _round = new();

    /// <summary>Registers one more song and returns its index; when a round is
    /// pending, the index takes a random place in it.</summary>
    public int Add()
    {
        var index = _count++;
        // With no round pending, the new index is simply included when the next round is filled.
        if (_round.Count == 0) return index;
        // Queue has no insert, so the pending items are rebuilt with the new index at a random
        // position, which may also be the end.
        var pending = _round.ToList();
        pending.Insert(_random.Next(pending.Count + 1), index);
        _round.Clear();
        foreach (var slot in pending) _round.Enqueue(slot);
        return index;
    }

    /// <summary>The index last drawn by <see cref="Next"/>, or null before the
    /// first draw.</summary>
    public int? Current { get; private set; }

    /// <summary>Draw the next song index, refilling a full shuffled round when
    /// the queue is empty. With more than one song, a new round never starts
    /// with the song just drawn.</summary>
    public int Next()
    {
        if (_round.Count == 0)
        {
            var round = Enumerable.Range(0, _count).ToArray();
            _random.Shuffle(round);
            // Swapping the first and last elements keeps the round a permutation while preventing
            // the same song from playing twice in a row across rounds.
            if (_count > 1 && round[0] == Current) (round[0], round[^1]) = (round[^1], round[0]);
            foreach (var index in round) _round.Enqueue(index);
        }
        return (Current = _round.Dequeue()).Value;
    }
}
