using System.Net;

namespace EvsaNex.Core.Community;

public sealed record CommunityResponse<T>(
    CommunityOutcome Outcome,
    T? Value,
    ApiErrorBody? Error = null,
    HttpStatusCode? Status = null
) where T : class
{
    /// <summary>
    /// An Ok response with a null Value still counts as not ok, so Value is non-null whenever
    /// IsOk holds.
    /// </summary>
    public bool IsOk => Outcome == CommunityOutcome.Ok && Value is not null;

    /// <summary>
    /// The API's own error code (<c>human_pass_required</c>,
    /// <c>rate_limited</c>), or null.
    /// </summary>
    public string? ErrorCode => Error?.Error;
}
