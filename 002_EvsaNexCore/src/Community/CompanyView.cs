using System.Text.Json.Serialization;

namespace EvsaNex.Core.Community;

public sealed partial record CompanyView
{
    /// <summary>
    /// The server runs the company roles and identity (colour and emblem, renaming, the deputy): it then
    /// always says how many deputies a company may have, which an older server never sends.
    /// </summary>
    [JsonIgnore]
    public bool HasRolesAndIdentity => MaxDeputies is not null;
}
