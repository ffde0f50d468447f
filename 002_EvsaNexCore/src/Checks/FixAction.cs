namespace EvsaNex.Core.Checks;

using EvsaNex.Core.Manifest;

/// <summary>
/// Discriminated union of user-triggerable remediations. Each record keeps only
/// the parameters the handler needs. Every FixAction carries a Label so the UI can
/// render it without a switch.
/// </summary>
public abstract record FixAction(string Label)
{
    /// <summary>Open a URL in the user's default browser.</summary>
    public sealed record OpenUri(string Label, string Uri) : FixAction(Label);

    /// <summary>Set the convoy size in the given config file to a specific integer.</summary>
    public sealed record SetConvoySize(string Label, string ConfigPath, int Value) : FixAction(Label);

    /// <summary>Download the mod archive matching the expected version into the mods folder. Used by
    /// both the first install and the update path.</summary>
    public sealed record DownloadMod(string Label, ModEntry Mod, string ModFolder, bool IsUpdate = false) : FixAction(Label);

    /// <summary>Install the bundled plugin into the game installation.</summary>
    public sealed record InstallPlugin(string Label, string GameInstallPath) : FixAction(Label);

    /// <summary>Remove the bundled plugin from the game installation when it should no longer be active.</summary>
    public sealed record RemovePlugin(string Label, string GameInstallPath) : FixAction(Label);

    /// <summary>Set the save format in the given config file.</summary>
    public sealed record SetSaveFormat(string Label, string ConfigPath) : FixAction(Label);

    /// <summary>Align the user's profile configuration with the convoy settings.</summary>
    public sealed record AlignConvoySettings(string Label, string ProfileConfig) : FixAction(Label);

    /// <summary>Restore the user's profile configuration as it was before alignment.</summary>
    public sealed record RestoreConvoySettings(string Label, string ProfileConfig) : FixAction(Label);

    /// <summary>Restore the DirectX 11 setting in the given config file.</summary>
    public sealed record RestoreDirectX11(string Label, string ConfigPath) : FixAction(Label);

    /// <summary>Remove the FPS limit in the given config file.</summary>
    public sealed record UnlockFps(string Label, string ConfigPath) : FixAction(Label);

    /// <summary>Shows the mod-order help dialog.</summary>
    public sealed record ShowModOrderHelp(string Label) : FixAction(Label);

    /// <summary>Move the listed mod archives out of the mods folder, used when an old
    /// convoy version is present alongside the current one.</summary>
    public sealed record MoveStrayMods(string Label, string ModFolder, IReadOnlyList<string> FileNames) : FixAction(Label)
    {
        /// <summary>
        /// Replaces the generated record equality, which would compare the FileNames list by
        /// reference, so two actions naming the same files in the same order count as equal. Order
        /// matters: ["a", "b"] and ["b", "a"] are not equal.
        /// </summary>
        public bool Equals(MoveStrayMods? other)
        {
            // A null FileNames on either side makes SequenceEqual throw rather than return false,
            // so both lists must be non-null.
            return other is not null
                && Label == other.Label
                && ModFolder == other.ModFolder
                && FileNames.SequenceEqual(other.FileNames);
        }

        /// <summary>
        /// Hashes only the list's count, not its items, so two records with equal names in equal
        /// order always hash alike, as Equals requires. Records whose lists differ only in content
        /// still collide; for example ["a.scs"] and ["b.scs"] both contribute a count of 1.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Label, ModFolder, FileNames.Count);
    }
}
