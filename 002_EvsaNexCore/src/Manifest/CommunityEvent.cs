using System;

namespace EvsaNex.Core.Manifest;

// One scheduled community event; Start and End carry their own offset.
public sealed record CommunityEvent(
    string Title,
    DateTimeOffset Start,
    DateTimeOffset End,
    string TimeZone,
    string Description,
    string Server);
