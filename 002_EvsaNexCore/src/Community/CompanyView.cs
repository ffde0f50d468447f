using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

public sealed partial record CompanyView
{
    /// <summary>
    /// The server runs the first companies phase (colour and emblem, renaming, the deputy): it then
    /// always says how many deputies a company may have, which an older server never sends.
    /// </summary>
    [JsonIgnore]
    public bool HasPhase1 => MaxDeputies is not null;
}
