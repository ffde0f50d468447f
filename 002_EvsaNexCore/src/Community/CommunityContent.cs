/*
 * Holds one parsed content revision with its streamers and signing flag; ShownAt keeps only
 * streamers whose IsCurrent check passes.
 */
using EvsaNex.Core.Signing;

namespace EvsaNex.Core.Community;

public sealed record CommunityContent(
    int Revision,
    IReadOnlyList<CommunityStreamer> Streamers,
    bool IsSigned,
    int Skipped = 0)
{
    public IReadOnlyList<CommunityStreamer> ShownAt(DateTimeOffset now) =>
        [.. Streamers.Where(streamer => streamer.IsCurrent(now))];
}
