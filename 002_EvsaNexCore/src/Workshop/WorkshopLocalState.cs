using EvsaNex.Core.Steam;

namespace EvsaNex.Core.Workshop;

/// <summary>
/// Where an item's files stand in Steam's workshop folders. Read and never written: the Steam
/// client keeps those folders.
/// </summary>
public sealed class WorkshopLocalState
{
    private readonly string _contentRoot;
    private readonly string _downloadRoot;
    private readonly Dictionary<string, (string Manifest, string Latest)> _installed = new();
    private readonly HashSet<string> _known = new();

    private WorkshopLocalState(string libraryPath)
    {
        var workshop = Path.Combine(libraryPath, "steamapps", "workshop");
        // 270880 is the workshop app id used for every path and for the acf file name.
        _contentRoot = Path.Combine(workshop, "content", "270880");
        _downloadRoot = Path.Combine(workshop, "downloads", "270880");
    }

    public static WorkshopLocalState Read(string libraryPath)
    {
        var state = new WorkshopLocalState(libraryPath);
        // Missing or damaged reads as nothing installed.
        var acf = VdfParser
            .TryParseFile(Path.Combine(libraryPath, "steamapps", "workshop", "appworkshop_270880.acf"))
            ?.Child("AppWorkshop");
        var details = acf?.Child("WorkshopItemDetails");
        // The manifest Steam has installed is paired with the latest one it knows of, taken from
        // the details section.
        foreach (var installed in acf?.Child("WorkshopItemsInstalled")?.Children ?? [])
            state._installed[installed.Key] = (
                installed.GetString("manifest"),
                details?.Child(installed.Key)?.GetString("latest_manifest"));
        // Every item in the details section is known, installed or not; a duplicate key adds
        // nothing.
        foreach (var known in details?.Children ?? [])
            state._known.Add(known.Key);
        return state;
    }

    public WorkshopItemState GetState(string workshopId)
    {
        // Installed only when Steam lists the item and its content folder is there.
        var content = Directory.Exists(Path.Combine(_contentRoot, workshopId));
        // A listing without the content folder falls through and is not counted as installed.
        if (_installed.TryGetValue(workshopId, out var state) && content)
            return state.Latest is { Length: > 0 } latest && latest != state.Manifest
                ? WorkshopItemState.UpdatePending
                : WorkshopItemState.Installed;
        // Known to Steam, or with files on disk, but not listed as installed: still on its way.
        if (_known.Contains(workshopId) || content ||
            Directory.Exists(Path.Combine(_downloadRoot, workshopId)))
        {
            return WorkshopItemState.Downloading;
        }
        return WorkshopItemState.Absent;
    }
}
