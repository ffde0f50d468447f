/*
 * Turns manifest JSON into a CommunityManifest, or into nothing plus a list of French problems.
 * Parse builds one Reader over the root element, and ReadManifest hands child Readers to the small
 * Read* functions, one per kind of entry. Every Reader carries its dotted path and the same error
 * list, so any check anywhere adds a message that names where it happened. A reader may still
 * return a partly checked object after a failure; only the final count of errors decides whether
 * the manifest is kept.
 */
using System.Globalization;
using System.Text.Json;
using EvsaNex.Core.Game;

namespace EvsaNex.Core.Manifest;

/// <summary>
/// Reads a community manifest (camelCase JSON) into a <see cref="CommunityManifest"/>. Every
/// problem found is listed in French; a manifest with any problem is refused as a whole.
/// </summary>
public static class ManifestParser
{
    /// <summary>
    /// Any other value of schemaVersion is reported as a problem, so the whole manifest is refused.
    /// </summary>
    private const int SupportedSchemaVersion = 1;

    /// <summary>
    /// Returns a manifest only when the walk recorded no errors at all; otherwise the manifest is
    /// null and the errors are returned.
    /// </summary>
    public static ManifestParseResult Parse(string json)
    {
        // A single list shared by every Reader made during this call, because each struct copy
        // holds a reference to it.
        var errors = new List<string>();
        try
        {
            // JSON nested deeper than 32 levels, like any malformed text, fails inside Parse and
            // ends up in the catch below.
            using var document = JsonDocument.Parse(json, new JsonDocumentOptions { MaxDepth = 32 });
            // An empty path marks the root, so root-level messages read "Manifeste : ..." without
            // a field name.
            var manifest = ReadManifest(new Reader(document.RootElement, string.Empty, errors));
            // The manifest can be non-null while errors exist, for example when only a news entry
            // failed; that case is still refused here.
            return new ManifestParseResult(errors.Count == 0 ? manifest : null, errors);
        }
        catch (JsonException ex)
        {
            errors.Add("Le manifeste n'est pas un JSON valide : " + ex.Message);
            return new ManifestParseResult(null, errors);
        }
    }

    /// <summary>
    /// Reads the required header fields before giving up, so a manifest missing both communityName
    /// and game lists both problems together.
    /// </summary>
    private static CommunityManifest? ReadManifest(Reader root)
    {
        if (!root.IsObject)
        {
            // Returns at once because every field read below would fail against a non-object.
            root.Fail("le manifeste doit être un objet JSON.");
            return null;
        }

        // A missing schemaVersion is already reported by Int, so only a present but different
        // number needs the extra message.
        var schema = root.Int("schemaVersion");
        if (schema is not null && schema != SupportedSchemaVersion)
            root.Fail($"schemaVersion {schema} n'est pas pris en charge par ce lanceur (attendu : {SupportedSchemaVersion}). Mets le lanceur à jour.");
        var name = root.Text("communityName");
        // game is required: a missing or non-object value fails inside Object and leaves game
        // null.
        var game = root.Object("game") is { } gameReader ? ReadGame(gameReader) : null;
        // mods is read before the null check so its problems are listed even when the header is
        // incomplete.
        var mods = root.List("mods", required: false, ReadMod);
        // Read early because each mod set falls back to this collection when it names none.
        var workshopCollectionId = root.OptionalText("workshopCollectionId");
        // When any of these three is null, the lists read inside the initializer below are never
        // visited, so their problems do not appear in this run's messages.
        if (schema is null || name is null || game is null)
            return null;

        // Lists that are absent come back empty rather than null, since List returns an empty list
        // for a missing optional field.
        var manifest = new CommunityManifest(
            schema.Value,
            name,
            root.OptionalUrl("website"),
            game,
            root.List("news", required: false, ReadNews),
            root.List("servers", required: false, ReadServer),
            mods)
        {
            Serial = root.OptionalLong("serial") ?? 0,
            Discord = root.OptionalUrl("discord"),
            Rules = root.OptionalUrl("rules"),
            WorkshopCollectionId = workshopCollectionId,
            Creators = root.List("creators", required: false, ReadCreator),
            ApiUrl = root.OptionalUrl("apiUrl"),
            ModSets = root.List("modSets", required: false, set => ReadModSet(set, workshopCollectionId)),
            Music = root.OptionalObject("music") is { } music ? ReadMusic(music) : null,
            DepartureSound = root.OptionalText("departureSound"),
            Playlist = root.List("playlist", required: false, ReadDownload),
            Events = root.List("events", required: false, ReadEvent),
            RetiredMods = root.List("retiredMods", required: false, ReadRetiredMod),
            OptionalMods = root.List("optionalMods", required: false, ReadMod),
            Deltas = root.List("deltas", required: false, ReadDelta),
            IgnoredDeltas = root.List("ignoredDeltas", required: false, item => item.AsText()),
            RetiredWorkshop = root.List("retiredWorkshop", required: false, ReadRetiredWorkshop),
            OnlyListedMods = root.OptionalBool("onlyListedMods") ?? false,
            WebsitePages = root.List("websitePages", required: false, ReadPage),
            DiscordText = root.OptionalText("discordText"),
            CommunityContentUrl = root.OptionalUrl("communityContentUrl"),
        };
        // The caller still discards this object if any list entry recorded an error.
        return manifest;
    }

    /// <summary>
    /// Reads the required game version and convoy size, plus an optional list of settings to align.
    /// </summary>
    private static GameRequirements? ReadGame(Reader game)
    {
        var version = game.Text("requiredVersion");
        var maxConvoySize = game.Int("maxConvoySize");
        // Has already showed the field is there, so required: true only decides what happens when
        // it is not an array: that fails inside Entries.
        var sync = game.Has("sync") ? game.List("sync", required: true, ReadSetting) : null;
        // Counts only the settings that were read successfully; dropped entries do not count
        // toward the limit.
        if (sync is not null && sync.Count > ConvoySync.MaxSettings)
            game.Fail($"« sync » contient plus de {ConvoySync.MaxSettings} réglages.");
        // The property pattern skips null, so a missing size is reported only once, by Int. A
        // value of 0 is reported here, yet the requirements are still built; the recorded error
        // then refuses the manifest.
        if (maxConvoySize is <= 0)
            game.Fail("« maxConvoySize » doit être plus grand que zéro.");
        if (version is null || maxConvoySize is null)
            return null;
        var requirements = new GameRequirements(version, maxConvoySize.Value);
        // Without a sync field the record keeps whatever Sync it has by default; with one, a copy
        // is made that holds the parsed list.
        return sync is null ? requirements : requirements with { Sync = sync };
    }

    /// <summary>
    /// Reads one setting to align: cvar and value are required, while file defaults to "profile"
    /// and label is optional.
    /// </summary>
    private static ConvoySetting? ReadSetting(Reader item)
    {
        var cvar = item.Text("cvar");
        var value = item.Text("value");
        var file = item.OptionalText("file") ?? "profile";
        var label = item.OptionalText("label");
        // A cvar that fails the pattern, or one that IsOwnedElsewhere reports, is refused; a
        // missing cvar was already reported by Text.
        if (cvar is not null && (!ConvoySync.CvarPattern().IsMatch(cvar) || ConvoySync.IsOwnedElsewhere(cvar)))
            item.Fail($"le réglage « {cvar} » ne peut pas être synchronisé par un convoi.");
        if (value is not null && !ConvoySync.ValuePattern().IsMatch(value))
            item.Fail($"la valeur « {value} » n'est pas une valeur de réglage valide.");
        if (label is { Length: > ConvoySync.MaxLabelLength })
            item.Fail($"le libellé dépasse {ConvoySync.MaxLabelLength} caractères.");
        // Matching is done after lowercasing, so "Global" and "GLOBAL" both map to
        // SettingScope.Global, and any other word maps to null.
        SettingScope? scope = file.ToLowerInvariant() switch
        {
            "profile" => SettingScope.Profile,
            "global" => SettingScope.Global,
            "local" => SettingScope.Local,
            _ => null,
        };
        if (scope is null)
            item.Fail($"« file » vaut « {file} » : profile, global ou local attendu.");
        // Any missing piece drops the entry; its reason has already been added to the errors.
        return cvar is null || value is null || scope is null
            ? null
            : new ConvoySetting(cvar, value, scope.Value, label);
    }

    /// <summary>
    /// date, title and text are required; the notes and image objects are optional and each points
    /// to a pinned file.
    /// </summary>
    private static NewsItem? ReadNews(Reader item)
    {
        var date = item.Text("date");
        var title = item.Text("title");
        var text = item.Text("text");
        NewsNotes? notes = null;
        if (item.OptionalObject("notes") is { } notesReader)
        {
            var (file, sha, size) = ReadPinnedFile(notesReader, NewsNotes.MaxBytes);
            // The path is only checked when a file name was read, so a missing file produces one
            // message rather than two.
            if (file is not null && !NewsNotes.IsSafePath(file))
                notesReader.Fail($"« {file} » doit être un fichier .txt du dossier {NewsNotes.Folder}/.");
            // A notes object whose sha256 or size is bad makes Notes null, but the error it
            // recorded still refuses the manifest.
            notes = file is null || sha is null || size is null ? null : new NewsNotes(file, sha, size.Value);
        }
        NewsImage? image = null;
        if (item.OptionalObject("image") is { } imageReader)
        {
            var (file, sha, size) = ReadPinnedFile(imageReader, NewsImage.MaxBytes);
            if (file is not null && !NewsImage.IsSafePath(file))
                imageReader.Fail($"« {file} » doit être une image .png du dossier {NewsImage.Folder}/.");
            image = file is null || sha is null || size is null ? null : new NewsImage(file, sha, size.Value);
        }
        return date is null || title is null || text is null
            ? null
            : new NewsItem(date, title, text)
            {
                Popup = item.OptionalBool("popup") ?? false,
                Notes = notes,
                Image = image,
            };
    }

    /// <summary>
    /// Reads a file name, its SHA-256 and its size for a file that is checked later, and applies an
    /// upper size limit given by the caller.
    /// </summary>
    private static (string? File, string? Sha256, long? Size) ReadPinnedFile(Reader item, long maxBytes)
    {
        var file = item.Text("file");
        var sha = item.Sha256("sha256");
        var size = item.Long("sizeBytes");
        // With maxBytes M, a size of 0 fails, 1 through M pass, and M+1 fails. A null size makes
        // both comparisons false, so a missing size is reported only by Long.
        if (size is <= 0 || size > maxBytes)
            item.Fail($"« sizeBytes » doit être entre 1 et {maxBytes.ToString(CultureInfo.InvariantCulture)} octets.");
        return (file, sha, size);
    }

    /// <summary>
    /// Reads one server: name, host and queryPort are required, and the other fields fall back to 0
    /// or an empty string.
    /// </summary>
    private static ServerEntry? ReadServer(Reader item)
    {
        var name = item.Text("name");
        var host = item.Text("host");
        // Port rejects values outside 1 to 65535, so queryPort 0 or 70000 drops the server.
        var queryPort = item.Port("queryPort");
        var virtualPort = item.OptionalInt("queryVirtualPort") ?? 0;
        var maxPlayers = item.OptionalInt("maxPlayers") ?? 0;
        return name is null || host is null || queryPort is null
            ? null
            : new ServerEntry(
                name,
                host,
                queryPort.Value,
                item.OptionalText("searchId") ?? string.Empty,
                virtualPort,
                item.OptionalText("passwordHint") ?? string.Empty,
                maxPlayers,
                item.OptionalText("description") ?? string.Empty)
            {
                ModSet = item.OptionalText("modSet"),
                Password = item.OptionalText("password"),
            };
    }

    /// <summary>
    /// Reads one mod whose required fields depend on its source: a workshop mod needs a numeric
    /// workshopId, and a direct mod needs a file name, url, hash and size.
    /// </summary>
    private static ModEntry? ReadMod(Reader item)
    {
        var name = item.Text("name");
        var sourceText = item.Text("source");
        // Lowercasing makes "Workshop" acceptable; a missing source stays null without a second
        // message, because Text already reported it.
        ModSource? source = sourceText?.ToLowerInvariant() switch
        {
            null => null,
            "workshop" => ModSource.Workshop,
            "direct" => ModSource.Direct,
            _ => null,
        };
        if (sourceText is not null && source is null)
            item.Fail($"« source » vaut « {sourceText} » : workshop ou direct attendu.");

        // These start empty; fields that do not belong to the chosen source are never read, so a
        // direct mod's workshopId is ignored.
        string? workshopId = null, fileName = null, sha256 = null;
        Uri? url = null;
        long size = 0;
        IReadOnlyList<Uri> mirrors = [];
        if (source == ModSource.Workshop)
        {
            workshopId = item.Text("workshopId");
            // An empty string never reaches this check, because AsText rejects it first.
            if (workshopId is not null && !workshopId.All(char.IsAsciiDigit))
                item.Fail("« workshopId » ne doit contenir que des chiffres.");
            fileName = item.OptionalText("fileName");
        }
        else if (source == ModSource.Direct)
        {
            fileName = item.Text("fileName");
            // A name containing a folder fails here: for "mods/a.scs", GetFileName returns
            // "a.scs", which differs from the input.
            if (fileName is not null && (fileName != Path.GetFileName(fileName) ||
                                         fileName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                item.Fail($"« {fileName} » n'est pas un simple nom de fichier.");
            url = item.Url("url");
            sha256 = item.Sha256("sha256");
            // A missing sizeBytes becomes 0 and then fails the next check too, so the entry gets
            // two messages: missing, and not above zero.
            size = item.Long("sizeBytes") ?? 0;
            if (size <= 0)
                item.Fail("« sizeBytes » doit être plus grand que zéro.");
            // Each mirror must pass AsUrl; invalid mirrors are dropped and reported, and the count
            // only covers the valid ones.
            mirrors = item.List("mirrors", required: false, mirror => mirror.AsUrl());
            if (mirrors.Count > ModEntry.MaxMirrors)
                item.Fail($"pas plus de {ModEntry.MaxMirrors} miroirs par mod.");
        }

        ModOrderRisk? risk = null;
        // orderRisk is optional, but when present it must be "crash" or "visual" in any case; an
        // unknown word records an error and leaves the risk null.
        if (item.OptionalText("orderRisk") is { } riskText)
        {
            risk = riskText.ToLowerInvariant() switch
            {
                "crash" => ModOrderRisk.Crash,
                "visual" => ModOrderRisk.Visual,
                _ => null,
            };
            if (risk is null)
                item.Fail($"« orderRisk » vaut « {riskText} » : crash ou visual attendu.");
        }

        ModInstallCondition? installWhen = null;
        if (item.OptionalObject("installWhen") is { } condition)
        {
            // paths is required inside installWhen; a missing workshopId leaves installWhen null,
            // and the error it recorded refuses the manifest.
            var partner = condition.Text("workshopId");
            var paths = condition.List("paths", required: true, path => path.AsText());
            installWhen = partner is null ? null : new ModInstallCondition(partner, paths);
        }

        var version = item.OptionalText("version") ?? string.Empty;
        // A mod counts as required unless it says otherwise.
        var required = item.OptionalBool("required") ?? true;
        var loadOrder = item.OptionalInt("loadOrder") ?? 0;
        // Every optional field above has already been read and checked, so its problems are
        // reported even when the mod itself is dropped.
        if (name is null || source is null)
            return null;
        return new ModEntry(name, version, source.Value, required, loadOrder, workshopId, fileName, url, sha256, size)
        {
            Mirrors = mirrors,
            OrderRisk = risk,
            OrderNote = item.OptionalText("orderNote"),
            OrderAgainst = item.List("orderAgainst", required: false, other => other.AsText()),
            Role = item.OptionalText("role"),
            InstallByDefault = item.OptionalBool("installByDefault") ?? false,
            InstallWhen = installWhen,
        };
    }

    /// <summary>
    /// Reads a creator; only name is required, and the URLs are optional but checked when present.
    /// </summary>
    private static CreatorEntry? ReadCreator(Reader item)
    {
        var name = item.Text("name");
        return name is null
            ? null
            : new CreatorEntry(
                name,
                item.OptionalText("role") ?? string.Empty,
                item.OptionalText("platform") ?? string.Empty,
                item.OptionalUrl("url"),
                item.OptionalUrl("avatarUrl"));
    }

    /// <summary>
    /// Reads one named mod set; a set without its own collection id uses the manifest-level one
    /// passed in as defaultCollection.
    /// </summary>
    private static ModSet? ReadModSet(Reader item, string? defaultCollection)
    {
        var id = item.Text("id");
        var seasonText = item.OptionalText("season") ?? "none";
        // Enum.TryParse also accepts numbers such as "1" and comma lists. IsDefined rejects
        // combined or undefined values, and the digit test rejects numeric forms, so only a
        // member's name in any case is kept. An absent season is read as "none".
        Season? season = Enum.TryParse<Season>(seasonText, ignoreCase: true, out var parsed) &&
                         Enum.IsDefined(parsed) && !seasonText.Any(char.IsDigit)
            ? parsed
            : null;
        if (season is null)
            item.Fail($"« season » vaut « {seasonText} » : none, winter ou summer attendu.");
        // A set must list its mods, even if the array is empty; a missing array records an error.
        var mods = item.List("mods", required: true, ReadMod);
        return id is null || season is null
            ? null
            : new ModSet(
                id,
                item.OptionalText("label") ?? id,
                season.Value,
                item.OptionalText("workshopCollectionId") ?? defaultCollection ?? string.Empty,
                mods);
    }

    /// <summary>
    /// Reads the menu music: file and title are required, and the loop points stay null when
    /// absent, unlike the other numbers, which default to 0.
    /// </summary>
    private static MusicTrack? ReadMusic(Reader item)
    {
        var file = item.Text("file");
        var title = item.Text("title");
        return file is null || title is null
            ? null
            : new MusicTrack(
                file,
                title,
                item.OptionalText("credit") ?? string.Empty,
                item.OptionalText("licence") ?? string.Empty,
                item.OptionalDouble("titleHitSeconds") ?? 0,
                item.OptionalDouble("loopStartSeconds"),
                item.OptionalDouble("loopEndSeconds"),
                item.OptionalDouble("gainDb") ?? 0)
            {
                Url = item.OptionalUrl("url"),
                Sha256 = item.Has("sha256") ? item.Sha256("sha256") : null,
                SizeBytes = item.OptionalLong("sizeBytes") ?? 0,
            };
    }

    /// <summary>
    /// Reads one playlist download; the hash and size are required, and the title falls back to the
    /// file name.
    /// </summary>
    private static MusicDownload? ReadDownload(Reader item)
    {
        var file = item.Text("file");
        var sha = item.Sha256("sha256");
        var size = item.Long("sizeBytes");
        return file is null || sha is null || size is null
            ? null
            : new MusicDownload(file, item.OptionalText("title") ?? file, sha, size.Value);
    }

    /// <summary>
    /// Reads one event, turning its local start and end text into moments in the given time zone,
    /// or in the default zone when none is given.
    /// </summary>
    private static CommunityEvent? ReadEvent(Reader item)
    {
        var title = item.Text("title");
        var startText = item.Text("start");
        var endText = item.OptionalText("end");
        var zoneId = item.OptionalText("timeZone") ?? EventTimes.DefaultTimeZone;
        var zone = EventTimes.FindZone(zoneId);
        // With an unknown zone, start and end are not parsed, so only the zone is reported.
        if (zone is null)
            item.Fail($"le fuseau « {zoneId} » est inconnu.");
        DateTimeOffset? start = null, end = null;
        if (zone is not null && startText is not null)
        {
            start = EventTimes.ToMoment(startText, zone);
            if (start is null)
                item.Fail($"« start » vaut « {startText} » : une date comme 2025-01-31T20:00 est attendue.");
        }
        if (zone is not null && endText is not null)
        {
            end = EventTimes.ToMoment(endText, zone);
            if (end is null)
                item.Fail($"« end » vaut « {endText} » : une date comme 2025-01-31T23:00 est attendue.");
        }
        // A missing end is placed the default duration after start; when start itself failed, end
        // stays null.
        end ??= start?.AddMinutes(EventTimes.DefaultDurationMinutes);
        // An end equal to start is refused as well: for example, 20:00 to 20:00 fails, and 20:00
        // to 19:00 fails.
        if (start is not null && end is not null && end <= start)
            item.Fail("l'événement finit avant de commencer.");
        return title is null || start is null || end is null
            ? null
            : new CommunityEvent(
                title,
                start.Value,
                end.Value,
                zoneId,
                item.OptionalText("description") ?? string.Empty,
                item.OptionalText("server") ?? string.Empty);
    }

    /// <summary>
    /// Reads a retired mod keyed by package; the display name falls back to the package.
    /// </summary>
    private static RetiredMod? ReadRetiredMod(Reader item)
    {
        var package = item.Text("package");
        return package is null
            ? null
            : new RetiredMod(
                package,
                item.OptionalText("name") ?? package,
                item.OptionalText("note") ?? string.Empty,
                item.OptionalBool("isTest") ?? false);
    }

    /// <summary>
    /// Reads a delta patch between two versions of a file; every field is required and all are read
    /// before the check, so each missing one is listed.
    /// </summary>
    private static ModDelta? ReadDelta(Reader item)
    {
        var fileName = item.Text("fileName");
        var from = item.Sha256("fromSha256");
        var fromSize = item.Long("fromSizeBytes");
        var to = item.Sha256("toSha256");
        var format = item.Text("format");
        var url = item.Url("url");
        var sha = item.Sha256("sha256");
        var size = item.Long("sizeBytes");
        return fileName is null || from is null || fromSize is null || to is null || format is null ||
               url is null || sha is null || size is null
            ? null
            : new ModDelta(fileName, from, fromSize.Value, to, format, url, sha, size.Value);
    }

    /// <summary>
    /// Reads a retired Workshop mod; only name is required, and workshopId may be absent.
    /// </summary>
    private static RetiredWorkshopMod? ReadRetiredWorkshop(Reader item)
    {
        var name = item.Text("name");
        return name is null
            ? null
            : new RetiredWorkshopMod(
                item.OptionalText("workshopId"), name, item.OptionalText("note") ?? string.Empty);
    }

    /// <summary>
    /// Reads a website link; both title and url are required.
    /// </summary>
    private static WebsitePage? ReadPage(Reader item)
    {
        var title = item.Text("title");
        var url = item.Url("url");
        return title is null || url is null ? null : new WebsitePage(title, url);
    }

    /// <summary>
    /// One JSON value with its path in the manifest; each read that fails adds a message naming
    /// the path and returns null.
    /// </summary>
    private readonly struct Reader(JsonElement element, string path, List<string> errors)
    {
        /// <summary>
        /// Also used by AsObject to check that a value is an object.
        /// </summary>
        public bool IsObject => element.ValueKind == JsonValueKind.Object;

        /// <summary>
        /// Gives, for example, "Manifeste, « mods[2].sha256 » : …" at depth, and "Manifeste : …" at
        /// the root.
        /// </summary>
        public void Fail(string problem) =>
            errors.Add(path.Length == 0 ? "Manifeste : " + problem : $"Manifeste, « {path} » : {problem}");

        /// <summary>
        /// GetProperty throws when the property is missing, so every caller checks Present or Has
        /// first.
        /// </summary>
        private Reader Child(string name) =>
            new(element.GetProperty(name), path.Length == 0 ? name : path + "." + name, errors);

        /// <summary>
        /// A property set to JSON null counts as absent, and so does any property looked up on a
        /// value that is not an object.
        /// </summary>
        public bool Has(string name) =>
            element.ValueKind == JsonValueKind.Object &&
            element.TryGetProperty(name, out var value) && value.ValueKind != JsonValueKind.Null;

        /// <summary>
        /// Reports a missing field only when it is required; an optional absence is silent.
        /// </summary>
        private bool Present(string name, bool required)
        {
            if (Has(name))
                return true;
            if (required)
                Fail($"le champ « {name} » manque.");
            return false;
        }

        /// <summary>
        /// There are two versions because the meaning of T? differs: for reference types it is a
        /// nullable reference, and for structs such as int or Reader it is Nullable&lt;T&gt;.
        /// </summary>
        private T? Read<T>(string name, bool required, Func<Reader, T?> read) where T : class =>
            Present(name, required) ? read(Child(name)) : null;

        private T? ReadValue<T>(string name, bool required, Func<Reader, T?> read) where T : struct =>
            Present(name, required) ? read(Child(name)) : null;

        public string? Text(string name) => Read(name, required: true, item => item.AsText());

        public string? OptionalText(string name) => Read(name, required: false, item => item.AsText());

        public Uri? Url(string name) => Read(name, required: true, item => item.AsUrl());

        public Uri? OptionalUrl(string name) => Read(name, required: false, item => item.AsUrl());

        public string? Sha256(string name) => Read(name, required: true, item => item.AsSha256());

        public int? Int(string name) => ReadValue(name, required: true, item => item.AsInt());

        public int? OptionalInt(string name) => ReadValue(name, required: false, item => item.AsInt());

        /// <summary>
        /// A missing port passes through as null, since Int has already reported it; a port outside
        /// the range records a second, specific message.
        /// </summary>
        public int? Port(string name)
        {
            var port = Int(name);
            if (port is null or (>= 1 and <= 65535))
                return port;
            Fail($"« {name} » doit être un port entre 1 et 65535.");
            return null;
        }

        public long? Long(string name) => ReadValue(name, required: true, item => item.AsLong());

        public long? OptionalLong(string name) => ReadValue(name, required: false, item => item.AsLong());

        public double? OptionalDouble(string name) =>
            ReadValue(name, required: false, item => item.AsDouble());

        public bool? OptionalBool(string name) => ReadValue(name, required: false, item => item.AsBool());

        /// <summary>
        /// Reader is a struct, so the object form goes through ReadValue and returns
        /// Nullable&lt;Reader&gt;.
        /// </summary>
        public Reader? Object(string name) => ReadValue(name, required: true, item => item.AsObject());

        public Reader? OptionalObject(string name) => ReadValue(name, required: false, item => item.AsObject());

        /// <summary>
        /// The entries of an array, each read by <paramref name="read"/>; an entry read as null
        /// has already said why. A missing optional array is empty.
        /// </summary>
        public IReadOnlyList<T> List<T>(string name, bool required, Func<Reader, T?> read) =>
            Present(name, required) ? Child(name).Entries(read) : [];

        /// <summary>
        /// Entries that read as null are left out of the result, but the index still advances, so
        /// paths keep the JSON position: a drop at [1] leaves the next entry labelled [2].
        /// </summary>
        private IReadOnlyList<T> Entries<T>(Func<Reader, T?> read)
        {
            if (element.ValueKind != JsonValueKind.Array)
            {
                Fail("une liste est attendue.");
                return [];
            }
            var result = new List<T>();
            var index = 0;
            foreach (var entry in element.EnumerateArray())
            {
                var value = read(new Reader(entry, $"{path}[{index++}]", errors));
                if (value is not null)
                    result.Add(value);
            }
            return result;
        }

        public string? AsText()
        {
            // A JSON string that is empty is refused just as a number or object would be.
            if (element.ValueKind == JsonValueKind.String && element.GetString() is { Length: > 0 } text)
                return text;
            Fail("un texte non vide est attendu.");
            return null;
        }

        public Uri? AsUrl()
        {
            if (AsText() is not { } text)
                return null;
            // The message calls a rejected value a non-https address.
            if (TrustedUrl.TryParse(text, out var url))
                return url;
            Fail($"« {text} » n'est pas une adresse https.");
            return null;
        }

        public string? AsSha256()
        {
            if (AsText() is not { } text)
                return null;
            // Accepts hex in any case and returns it lowercased, so "AB…" becomes "ab…".
            if (text.Length == 64 && text.All(char.IsAsciiHexDigit))
                return text.ToLowerInvariant();
            Fail("une empreinte SHA-256 de 64 chiffres hexadécimaux est attendue.");
            return null;
        }

        public int? AsInt()
        {
            // TryGetInt32 refuses fractions such as 1.5 and values outside the int range such as
            // 3000000000; both get the same message.
            if (element.ValueKind == JsonValueKind.Number && element.TryGetInt32(out var number))
                return number;
            Fail("un nombre entier est attendu.");
            return null;
        }

        public long? AsLong()
        {
            if (element.ValueKind == JsonValueKind.Number && element.TryGetInt64(out var number))
                return number;
            Fail("un nombre entier est attendu.");
            return null;
        }

        public double? AsDouble()
        {
            // Only finite values pass, so a number that does not fit in a double is refused.
            if (element.ValueKind == JsonValueKind.Number && element.TryGetDouble(out var number) &&
                double.IsFinite(number))
                return number;
            Fail("un nombre est attendu.");
            return null;
        }

        public bool? AsBool()
        {
            // Only JSON true and false pass; the strings "true" and "false" are refused.
            if (element.ValueKind is JsonValueKind.True or JsonValueKind.False)
                return element.GetBoolean();
            Fail("true ou false est attendu.");
            return null;
        }

        public Reader? AsObject()
        {
            // Returns this same Reader, so reads that follow keep the object's path.
            if (IsObject)
                return this;
            Fail("un objet est attendu.");
            return null;
        }
    }
}
