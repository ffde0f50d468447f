/*
 * Holds a parsed community manifest, or null, alongside the error messages from parsing it.
 */
using EvsaNex.Core.Manifest;
using System.Collections.Generic;

namespace EvsaNex.Core.Manifest
{
    public sealed record ManifestParseResult(
        CommunityManifest? Manifest,
        IReadOnlyList<string> Errors)
    {
        /// <summary>
        /// Only checks Manifest for null and ignores Errors.
        /// </summary>
        public bool IsValid => Manifest != null;
    }
}
