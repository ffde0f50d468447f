using System.IO.Compression;
using System.Text;
using EvsaNex.Core.Manifest;

namespace EvsaNex.Core.Troubleshoot;

/// <summary>
/// What the pack is built from: the two log bodies, the newest crash block,
/// the diagnosis and the details the resume repeats. The caller reads the
/// files and passes strings.
/// </summary>
public sealed record StaffPackInput(
    string? GameLogText,
    CrashBlock? LastCrash,
    string? LauncherLogText,
    string LauncherVersion,
    DateTimeOffset Now,
    Diagnosis Diagnosis,
    CommunityManifest? Manifest,
    string UserName);

/// <summary>
/// Text is held unencoded; Bytes counts it in UTF-8 only when asked, the same encoding WriteZip
/// uses.
/// </summary>
public sealed record StaffPackFile(string Name, string Text)
{
    /// <summary>
    /// Measured over the text that will be written, in UTF-8.
    /// </summary>
    public int Bytes => Encoding.UTF8.GetByteCount(Text);
}

/// <summary>
/// The files the pack will carry, resume first.
/// </summary>
public sealed record StaffPackPlan(IReadOnlyList<StaffPackFile> Files)
{
    /// <summary>
    /// The resume always comes first.
    /// </summary>
    public StaffPackFile Resume => Files[0];
}

/// <summary>
/// Builds the player's support pack: one ZIP holding a resume and the redacted
/// game log, crash block and launcher log.
/// </summary>
public static class StaffPack
{
    public const string ResumeName = "resume.txt";
    public const string GameLogName = "game.log.txt";
    public const string CrashName = "game.crash.txt";
    public const string LauncherLogName = "lanceur.log";

    /// <summary>
    /// How much of the launcher's own logs is carried: the tail of each of the
    /// newest files.
    /// </summary>
    public const int LauncherLogTailBytes = 200_000;
    public const int LauncherLogFiles = 2;

    /// <summary>
    /// Every log that goes into the pack passes through <see cref="LogRedaction.Clean"/>.
    /// </summary>
    public static StaffPackPlan Plan(StaffPackInput input)
    {
        // The resume is added before any log, which is what StaffPackPlan.Resume relies on when it
        // reads Files[0].
        var files = new List<StaffPackFile> { new(ResumeName, Resume(input)) };

        // An empty game log still gets a file, while a blank launcher log gets none: the two null
        // checks differ on purpose of the shown code.
        if (input.GameLogText is not null)
        {
            files.Add(new(GameLogName, LogRedaction.Clean(input.GameLogText, input.UserName)));
        }
        if (input.LastCrash is not null)
        {
            files.Add(new(CrashName, LogRedaction.Clean(input.LastCrash.Text, input.UserName)));
        }
        // Whitespace-only launcher text is left out, so no empty lanceur.log is packed.
        if (!string.IsNullOrWhiteSpace(input.LauncherLogText))
        {
            files.Add(new(LauncherLogName, LogRedaction.Clean(input.LauncherLogText, input.UserName)));
        }

        return new(files);
    }

    /// <summary>
    /// The resume: what staff opens first — the versions, how the last session
    /// ended, the newest crash, the recognized cause and the active mods.
    /// </summary>
    public static string Resume(StaffPackInput input)
    {
        // Diagnosis.Log may be null when there is no game log; every use below goes through ?. or
        // a fallback.
        var d = input.Diagnosis; var log = d.Log; var sb = new StringBuilder();

        Line("Route Boréale — dossier pour le staff", ref sb);
        Line("Préparé le : " + input.Now.ToLocalTime().ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture) + " (heure locale)", ref sb);
        Line("Lanceur : " + input.LauncherVersion, ref sb);
        Line("Jeu : " + (log?.GameVersion ?? "inconnu") + (input.Manifest?.Game.RequiredVersion is { } wanted ? " (serveur : " + wanted + ")" : string.Empty), ref sb);
        // The h\:mm\:ss format drops whole days, so a 26-hour span prints as 2:00:00.
        Line("Dernière partie : " + EndText(d.End) + (log?.RunTime is { } span ? ", durée du journal " + $"{span:h\\:mm\\:ss}" : string.Empty), ref sb);

        if (d.Crash is { } crash)
        {
            Line(
                "Dernier plantage enregistré : " + crash.CreatedLocal.ToString("yyyy-MM-dd HH:mm", System.Globalization.CultureInfo.InvariantCulture)
                + (d.CrashIsFromThisSession ? " (pendant cette partie)" : " (d'une partie plus ancienne)")
                + $" — {crash.ExceptionCode} {crash.ExceptionName}, module en cause : {crash.FaultModule ?? "aucun"}",
                ref sb);
        }

        Line("Cause reconnue : " + (d.Main.IsKnown ? d.Main.Title + " [" + d.Main.RuleId + "]" : "aucune"), ref sb);
        foreach (var other in d.Others)
        {
            Line($"Autre piste : {other.Title} [{other.RuleId}]", ref sb);
        }

        if (log?.PhysicalTotalMb is { } installed) Line($"Mémoire du PC : {installed} Mo", ref sb);
        // With a null log, Count > 0 is false through the lifted comparison, so log is not null
        // inside the join.
        if (log?.Plugins.Count > 0) Line("Plugins chargés par le jeu : " + string.Join(", ", log.Plugins), ref sb);

        // Falls back to an empty list, so the count line reads (0) rather than failing.
        var active = log?.Mods?.Mods ?? Array.Empty<Core.Mods.ActiveMod>();
        Line(string.Empty, ref sb);
        Line($"Mods actifs dans la dernière partie ({active.Count}), du moins prioritaire au plus prioritaire :", ref sb);
        foreach (var mod in active)
        {
            Line("  - " + mod.Name + " — " + mod.Version, ref sb);
        }

        Line(string.Empty, ref sb);
        Line("Copié du jeu sans le toucher : game.log.txt, et le dernier bloc de game.crash.txt. Jamais de sauvegardes, de profil ni de config.cfg.", ref sb);
        Line("Caché dans les copies : le nom d'utilisateur Windows (" + LogRedaction.UserMask + "), l'ID Steam (" + LogRedaction.SteamIdMask + "), le nom des profils (" + LogRedaction.ProfileMask + "), les pseudos multijoueur des joueurs de la session, le tien compris (" + LogRedaction.PlayerMask + ").", ref sb);

        return sb.ToString();

        // CRLF is written explicitly so the resume reads the same in Windows editors, whatever
        // platform builds it.
        static void Line(string line, ref StringBuilder sb) => sb.Append(line).Append("\r\n");
    }

    private static string EndText(SessionEnd end) => end switch
    {
        SessionEnd.Clean => "fermée normalement",
        SessionEnd.Crash => "plantage (game.crash.txt a un bloc de cette partie)",
        SessionEnd.Abrupt => "fermée sans prévenir (ni fin normale ni plantage écrits)",
        SessionEnd.Running => "le jeu roulait encore",
        _ => "pas de journal du jeu",
    };

    /// <summary>
    /// Writes every file of the plan into a ZIP on the given stream, as UTF-8
    /// without a byte order mark. The stream stays open.
    /// </summary>
    public static void WriteZip(Stream output, StaffPackPlan plan, DateTimeOffset now)
    {
        // leaveOpen keeps the caller's stream usable; disposing the archive at the end of the
        // method writes the central directory, so the ZIP is valid only after return.
        using var archive = new ZipArchive(output, ZipArchiveMode.Create, leaveOpen: true);
        // Every entry is dated to the moment the pack was made.
        foreach (var file in plan.Files)
        {
            var entry = archive.CreateEntry(file.Name, CompressionLevel.Optimal);
            entry.LastWriteTime = now;
            using var writer = entry.Open();
            // A fresh encoder with false means no byte order mark is written before the text.
            var bytes = new UTF8Encoding(false).GetBytes(file.Text);
            writer.Write(bytes, 0, bytes.Length);
        }
    }

    /// <summary>
    /// The file name offered in the save dialog.
    /// </summary>
    public static string SuggestedName(DateTimeOffset now) =>
        "RouteBoreale-depannage-" + now.ToLocalTime().ToString("yyyy-MM-dd-HHmm", System.Globalization.CultureInfo.InvariantCulture) + ".zip";

    /// <summary>
    /// The pack must not be saved inside the game's documents folder or its
    /// install folder.
    /// </summary>
    public static bool IsSafeSaveLocation(string path, string? atsDocumentsFolder, string? gameInstallFolder)
    {
        return !IsUnder(path, atsDocumentsFolder) && !IsUnder(path, gameInstallFolder);
    }

    private static bool IsUnder(string path, string? folder)
    {
        if (string.IsNullOrWhiteSpace(folder))
        {
            return false;
        }

        var fullPath = Path.GetFullPath(path);
        // The trailing separator stops "C:\Games\ATS2" from counting as inside "C:\Games\ATS"; the
        // comparison ignores case as Windows paths do.
        var folderPrefix = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)) + Path.DirectorySeparatorChar;
        // A path equal to the folder itself, without a separator, is not counted as under it.
        return fullPath.StartsWith(folderPrefix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The end of the newest launcher log files: the last 200 KB of each, read
    /// through a share-everything handle because the launcher may still be
    /// writing to them. Null when there is no log at all.
    /// </summary>
    public static string? ReadLauncherLog(string? logFolder)
    {
        if (logFolder is null || !Directory.Exists(logFolder)) return null;
        try
        {
            // Newest first by ordinal name, take two, then reverse so the pack reads oldest to
            // newest; this assumes names sort by date.
            var files = Directory.EnumerateFiles(logFolder, "evsanex-*.log")
                .OrderByDescending(file => file, StringComparer.Ordinal)
                .Take(LauncherLogFiles)
                .Reverse()
                .ToList();
            // No matching files gives null, the same as a missing folder.
            if (files.Count == 0) return null;

            var sb = new StringBuilder();
            foreach (var file in files)
            {
                sb.Append("===== ").Append(Path.GetFileName(file)).Append(" =====\r\n")
                    .Append(Tail(file)).Append("\r\n");
            }

            return sb.ToString();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static string Tail(string file)
    {
        // Sharing write and delete lets the live log stay open for appending and rotating while it
        // is read.
        using var stream = new FileStream(
            file,
            FileMode.Open,
            FileAccess.Read,
            FileShare.Read | FileShare.Write | FileShare.Delete);
        if (stream.Length > LauncherLogTailBytes)
        {
            // Seeking 200,000 bytes from the end may land inside a multi-byte UTF-8 character, so
            // the first characters read can come out garbled.
            stream.Seek(-LauncherLogTailBytes, SeekOrigin.End);
        }

        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    }
}
