namespace EvsaNex.Core.Mods;

using System.Net.Http.Headers;

///<summary>Supplies one file's download header, issuing it from the server on demand. <paramref
///name="renew"/> (the Steam ticket died mid-download) discards a held grant. Null from the source,
///or returning null, downloads without one.</summary>
public delegate Task<AuthenticationHeaderValue?> ModGrantSource(
  string webName, string sha256, bool renew, CancellationToken cancellation);
