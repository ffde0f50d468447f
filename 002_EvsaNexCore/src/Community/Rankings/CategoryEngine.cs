namespace EvsaNex.Core.Community.Rankings;

/// <summary>
/// Replays a person's settings history, in the order it happened, into the
/// category they are counted in.
///
/// A promotion has to be EARNED. A stronger state counts only once its
/// streak has lasted for the promotion hold and a delivery has been made
/// within it. If the state comes off before then, it does not count.
///
/// Demotion is never delayed.
/// </summary>
public static class CategoryEngine
{
    public static CategoryState Replay(
        IEnumerable<CategoryObservation> observations, DateTimeOffset now,
        TimeSpan promotion)
    {
        // Readings taken at the same moment put non-deliveries before
        // deliveries.
        var ordered = observations
            .OrderBy(observation => observation.At)
            .ThenBy(observation => observation.IsDelivery)
            .ToList();

        var experience = new Part<Experience>(promotion);
        var gearbox = new Part<bool>(promotion);
        var segments = new List<CategorySegment>();
        RankingCategory? current = null;

        void Relabel(DateTimeOffset at, string reason)
        {
            // Normalises BOTH parts at every timeline moment - not only
            // when something changed - so a lapsed hold promotes the
            // marker at the moment it promoted, not at the next run.
            if (experience.Current is not { } baseline) return;
            // An unknown gearbox state counts as synchronized until some reading shows otherwise.
            var category = new RankingCategory(baseline, gearbox.Current ?? false);
            if (current is { } last && last == category) return;

            current = category;
            // The first segment is always labelled "first", whatever reason the caller passes.
            segments.Add(new CategorySegment(at, category, segments.Count == 0 ? "first" : reason));
        }

        void PromoteUntil(DateTimeOffset until)
        {
            while (true)
            {
                var experienceDue = experience.DueAt(until);
                var gearboxDue = gearbox.DueAt(until);
                // The part that falls due first is promoted first.
                if (experienceDue is null && gearboxDue is null) break;

                // On a tie the experience part promotes first; the gearbox then promotes at the
                // same instant and can add a second segment with the same start time.
                if (gearboxDue is null || (experienceDue is { } lead && lead <= gearboxDue))
                {
                    experience.Promote();
                    Relabel(experienceDue!.Value, "promotion");
                    continue;
                }
                gearbox.Promote();
                Relabel(gearboxDue!.Value, "promotion");
            }
        }

        foreach (var observation in ordered)
        {
            // Promotions that fell due before this reading are applied first, so the reading is
            // compared against the baseline as it stood at that moment.
            PromoteUntil(observation.At);

            var changed = false;
            if (observation.Experience is { } seen)
                changed |= experience.Observe(observation.At, seen, observation.IsDelivery);
            if (observation.NonSync is { } open)
                changed |= gearbox.Observe(observation.At, open, observation.IsDelivery);

            // "first" is only used when nothing was lowered, which in practice means the first
            // baseline reading created the segment.
            Relabel(observation.At, changed ? "lower_settings" : "first");
        }
        PromoteUntil(now);

        if (current is not { } category) return CategoryState.None;

        var last = segments[^1];
        var target = experience.Target ?? category.Experience;
        var gearboxTarget = gearbox.Target ?? category.NonSync;
        // A pending promotion is reported only when some part's target would give a category
        // different from the current one.
        var moving = new RankingCategory(target, gearboxTarget) != category;

        // When only one part has a streak, the other's null start is ignored.
        DateTimeOffset? earliest = moving
            ? Earliest(experience.StreakStart, gearbox.StreakStart)
            : null;
        DateTimeOffset? promotesAt = moving
            ? Earliest(experience.PromotesAt, gearbox.PromotesAt)
            : null;

        return new CategoryState(
            current, last.From, last.Reason, moving ? new(target, gearboxTarget) : null,
            earliest, promotesAt, segments
        );
    }

    /// <summary>
    /// What a single run is COUNTED in: the category at its moment, lowered
    /// to the weakest experience any of the run's readings shows, and to a
    /// synchronized gearbox if any reading shows one.
    /// </summary>
    public static RankingCategory? CountedIn(
        RankingCategory? atMoment, IEnumerable<CategoryObservation> runReadings)
    {
        // Without a category at the run's moment there is nothing to lower, so the run counts in
        // none.
        if (atMoment is not { } counted) return null;

        var experience = counted.Experience;
        var synchronized = counted.NonSync;
        foreach (var observation in runReadings)
        {
            // Experience values are compared by their integer value, so a smaller number counts as
            // weaker.
            if (observation.Experience is { } seen && (int)seen < (int)experience)
                experience = seen;
            // Readings without a gearbox value leave the flag as it is; one synchronized reading
            // is enough to clear it.
            if (observation.NonSync is false) synchronized = false;
        }
        return new RankingCategory(experience, synchronized);
    }

    /// <summary>The earlier of the two moments, or whichever one is known.</summary>
    private static DateTimeOffset? Earliest(DateTimeOffset? a, DateTimeOffset? b)
        => a is not null && (b is null || a <= b) ? a : b;

    private sealed class Part<T>(TimeSpan promotion) where T : struct
    {
        private DateTimeOffset? _firstDelivery;

        public T? Current { get; private set; }
        public DateTimeOffset? StreakStart { get; private set; }
        public T? Target { get; private set; }

        /// <summary>When the waiting ends - the hold after the streak's own
        /// start, or the first delivery, whichever is later.</summary>
        public DateTimeOffset? PromotesAt
        {
            get
            {
                // With no delivery inside the streak there is no promotion time, so the part waits
                // however long the streak runs.
                if (StreakStart is not { } start || _firstDelivery is not { } delivered) return null;

                // For example, a streak starting 10:00 with a 2h hold promotes at 12:00 if the
                // first delivery was at 11:00, and at 13:00 if it was at 13:00.
                return Later(start + promotion, delivered);
            }
        }

        /// <summary>The time this part promotes by <paramref name="until"/>, or null if it has not.</summary>
        public DateTimeOffset? DueAt(DateTimeOffset until) =>
            PromotesAt is { } due && due <= until ? due : null;

        public void Promote()
        {
            // Promotion takes the target, not the latest reading, and the next stronger reading
            // starts a fresh streak.
            Current = Target;
            StreakStart = null;
            Target = null;
            _firstDelivery = null;
        }

        /// <summary>Returns true when <paramref name="seen"/> lowers the category.</summary>
        public bool Observe(DateTimeOffset at, T seen, bool isDelivery)
        {
            if (Current is not { } baseline)
            {
                // The first reading sets the baseline at once, with no hold, and does not count as
                // a lowering.
                Current = seen;
                return false;
            }

            var comparison = Comparer<T>.Default.Compare(seen, baseline);
            // An equal or weaker reading breaks the streak and forgets its delivery; only a weaker
            // one also moves Current down immediately.
            if (comparison <= 0)
            {
                StreakStart = null;
                Target = null;
                _firstDelivery = null;
                if (comparison < 0)
                {
                    Current = seen;
                    return true;
                }
                return false;
            }

            if (StreakStart is null)
            {
                StreakStart = at;
                Target = seen;
            }
            else if (Comparer<T>.Default.Compare(seen, Target!.Value) < 0)
                Target = seen;

            // Only the streak's first delivery counts, so later deliveries cannot push the
            // promotion time back.
            if (isDelivery) _firstDelivery ??= at;

            return false;
        }

        private static DateTimeOffset Later(DateTimeOffset a, DateTimeOffset b) => a > b ? a : b;
    }
}
