namespace EvsaNex.Core.Settings;

/// <summary>
/// Centralisation des dossiers utilisés par l'application.
/// </summary>
public sealed class AppPaths
{
    /// <summary>
    /// Nom du dossier créé dans AppData\Local.
    /// </summary>
    public const string FolderName = "EvsaNex";

    /// <summary>
    /// Initialise les chemins à partir d'une racine connue.
    /// </summary>
    public AppPaths(string root)
    {
        // The root is stored as given; no folder is created or checked here.
        Root = root;
    }

    /// <summary>
    /// Racine fonctionnelle du lanceur.
    /// </summary>
    public string Root { get; }

    /// <summary>
    /// Dossier des journaux quotidiens.
    /// </summary>
    public string LogFolder => Path.Combine(Root, "logs");

    /// <summary>
    /// Réglages durables du lanceur.
    /// </summary>
    public string SettingsFile => Path.Combine(Root, "settings.json");

    /// <summary>
    /// Fichier du sel local de pseudonymisation.
    /// </summary>
    public string PseudonymKeyFile => Path.Combine(Root, "pseudonyms.key");

    /// <summary>
    /// Dossier des sauvegardes automatiques des réglages.
    /// </summary>
    public string SettingsBackupsFolder =>
        Path.Combine(Root, "sauvegardes-reglages");

    /// <summary>
    /// Dossier des correctifs de contenu téléchargés.
    /// </summary>
    public string PatchesFolder => Path.Combine(Root, "cache", "patches");

    /// <summary>
    /// Retourne l'arborescence par défaut sous %LOCALAPPDATA%.
    /// </summary>
    public static AppPaths Default()
    {
        // The folder under Local AppData is not created here; callers create what they write to.
        var localAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        return new(Path.Combine(localAppData, FolderName));
    }
}
