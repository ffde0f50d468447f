using System;
using System.Collections.Generic;
using System.Linq;

namespace EvsaNex.Core.Journal
{
    public sealed record DutyCardView(
        bool IsModeOn,
        bool HasGame,
        DutyStatus Status,
        string StatusText,
        string PhaseText,
        string Guide,
        string NextDay,
        IReadOnlyList<DutyStepView> Steps,
        IReadOnlyList<DutyButtonView> Buttons,
        DutyGridView Grid,
        DutyClockView Clock,
        IReadOnlyList<DutyGaugeView> Gauges,
        IReadOnlyList<DutyLogRow> Recent,
        string BadgeText,
        bool IsBadgeGreen)
    {
        public bool IsBadgeWaiting { get; init; }

        public DutyStartView Start { get; init; } = DutyStartView.Hidden;
    }

    public sealed record DutyStartView(
        bool IsShown, bool IsEnabled, string Label, string Text)
    {
        public static readonly DutyStartView Hidden = new(false, false, "", "");
    }

    // One stretch of one status.
    public sealed record DutySpan(
        DateTimeOffset From,
        DateTimeOffset To,
        DutyStatus Status);

    // Reducer over the recorded day: status changes fitted into the day window.
    public static class DutyTrace
    {
        // The day window the journal consumes: the day in progress from its
        // real start, else the latest completed day. Null before any duty day.
        public static (DateTimeOffset Start, DateTimeOffset End)? ShownDay(
            DutyDayState state, DateTimeOffset now)
        {
            if (state.DayStartedAt is { } started)
                return (started, now > started ? now : started);
            if (state.Days.Count > 0)
            {
                var last = state.Days[^1];
                return (last.Start, last.End);
            }
            return null;
        }

        public static IReadOnlyList<DutySpan> Spans(DutyDayState state, DateTimeOffset now)
        {
            // Spans run back to back from the window start to its end with no gaps; an empty list
            // only when there is no day to show.
            if (ShownDay(state, now) is not { } day)
                return Array.Empty<DutySpan>();

            var inDay = state.Track
                .Where(point => point.Wall <= day.End)
                .OrderBy(point => point.Wall)
                .ToList();
            // t0 may predate the shown day; clip it to the window start.
            var status = inDay.LastOrDefault(point => point.Wall <= day.Start)?.Status
                         ?? DutyStatus.Rest;

            var spans = new List<DutySpan>();
            var cursor = day.Start;

            void Stretch(DateTimeOffset until)
            {
                // Zero or negative lengths are skipped, so the cursor never moves backwards.
                if (until <= cursor) return;
                // Consecutive equal statuses read as one uninterrupted stretch.
                if (spans.Count > 0 && spans[^1].Status == status)
                    spans[^1] = spans[^1] with { To = until };
                else
                    spans.Add(new DutySpan(cursor, until, status));
                cursor = until;
            }

            // Points at exactly the start were already used as the opening status, so only later
            // ones split the day.
            foreach (var point in inDay.Where(point => point.Wall > day.Start))
            {
                // The old status runs up to this change, then the change takes over. Two points at
                // the same instant leave only the later status, since the zero-length stretch is
                // dropped.
                Stretch(point.Wall);
                status = point.Status;
            }
            Stretch(day.End);
            return spans;
        }

        /// <summary>
        /// Example: Drive spans of 09:00–10:30 and 11:00–11:15 total 105 minutes.
        /// </summary>
        public static double Minutes(IEnumerable<DutySpan> spans, DutyStatus status) =>
            spans.Where(span => span.Status == status).Sum(span => (span.To - span.From).TotalMinutes);
    }
}
