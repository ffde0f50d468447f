/*
 * Tests news popups and release notes. NewsPopups picks the first popup item whose "date|title"
 * key was not acknowledged and keeps a bounded list of acknowledged keys. NewsNotesLibrary reads
 * notes announced in the manifest from beside a local manifest, only when size and SHA-256 match.
 * NotesText classifies note lines and splits them into label and search-match segments using a
 * folded, same-length form of the text. The first test runs the whole path from loading the
 * manifest to parsed, highlighted lines.
 */
using System.Security.Cryptography;
using System.Text;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class NewsTests
{
    /// <summary>
    /// The raw literal loses the indentation up to its closing quotes. The seven kinds expected
    /// below show the underline rows yield no lines of their own.
    /// </summary>
    private const string Notes = """
        NOTES DU SERVEUR 1.53
        =====================
        Nouveautés
        =====================
        Le convoi du jeudi change d'heure.
        ■ Mods
        - Carte du Nord mise à jour
            • Vérifie ta version
          Version : 1.53
        """;

    private static string Sha(byte[] bytes) => Convert.ToHexStringLower(SHA256.HashData(bytes));

    private static string Manifest(string news) => $$"""
        {
          "schemaVersion": 1,
          "communityName": "Convoi du Nord",
          "game": { "requiredVersion": "1.53", "maxConvoySize": 128 },
          "mods": [],
          "news": [{{news}}]
        }
        """;

    private static string NewsJson(string date, string title, bool popup, string notes = "") =>
        $$"""{ "date": "{{date}}", "title": "{{title}}", "text": "…", "popup": {{(popup ? "true" : "false")}}{{notes}} }""";

    private static NewsItem Item(string date, string title, bool popup) => new(date, title, "…") { Popup = popup };

    /// <summary>
    /// Encodes segments compactly: L marks label text, M marks matched text, then a colon, the text
    /// and a closing pipe. So "LM:sion : |" is text both inside the label and matched.
    /// </summary>
    private static string Marked(IEnumerable<NotesSegment> segments) =>
        string.Concat(segments.Select(segment => (segment.IsLabel ? "L" : "") + (segment.IsMatch ? "M" : "") + ":" + segment.Text + "|"));

    [Fact]
    public async Task The_first_unread_popup_opens_its_verified_notes_split_into_searchable_lines()
    {
        using var folder = new TempFolder();
        using var http = new HttpClient();
        var bytes = Encoding.UTF8.GetBytes(Notes);
        folder.Write("site/notes/serveur-1-53.txt", bytes);
        // Appended inside the third news object, announcing the notes file by path relative to the
        // site folder, its hash and its size.
        var notes = $$""", "notes": { "file": "notes/serveur-1-53.txt", "sha256": "{{Sha(bytes)}}", "sizeBytes": {{bytes.Length}} }""";
        var path = folder.Write("site/manifest.json", Manifest(string.Join(",",
            NewsJson("2026-05-01", "Ancienne", true), NewsJson("2026-05-02", "Simple", false), NewsJson("2026-05-03", "Mise à jour", true, notes))));
        var manifest = (await new ManifestLoader(http).LoadWithCacheAsync(path, CancellationToken.None)).Manifest;

        // The first popup is acknowledged by its key and the second item is not a popup, so the
        // third is shown.
        var item = NewsPopups.ToShow(manifest.News, ["2026-05-01|Ancienne"]);
        Assert.Equal("Mise à jour", item?.Title);

        var library = new NewsNotesLibrary(new VerifiedDownloader(http), folder.Combine("cache", "notes"), null);
        var lines = NotesText.Parse(await library.ReadAsync(item!.Notes!, path, CancellationToken.None));

        Assert.Equal([NotesLineKind.Title, NotesLineKind.Section, NotesLineKind.Paragraph, NotesLineKind.Heading,
            NotesLineKind.Bullet, NotesLineKind.Bullet, NotesLineKind.Detail], lines.Select(line => line.Kind));
        // The sixth line is the indented bullet. Folding lets "verif" match "Vérif", and the
        // segment keeps the original accented text.
        Assert.Equal("M:Vérif|:ie ta version|", Marked(NotesText.Segments(lines[5], NotesText.Fold("verif"))));
        Assert.Equal("L:Version : |:1.53|", Marked(NotesText.Segments(lines[6])));
        // Acknowledge appends the keys of bulletin popups not already present. Acknowledging from
        // an empty list covers every popup, leaving nothing to show.
        Assert.Equal(["2026-05-01|Ancienne", "2026-05-03|Mise à jour"], NewsPopups.Acknowledge(manifest.News, ["2026-05-01|Ancienne"]));
        Assert.Null(NewsPopups.ToShow(manifest.News, NewsPopups.Acknowledge(manifest.News, [])));
    }

    /// <summary>
    /// Only "Serveur" before " : " becomes a label. The long phrase before " : " gets none, and
    /// "Heure:" gets none because there is no space before the colon. A dash followed by a digit
    /// stays a paragraph.
    /// </summary>
    [Theory]
    [InlineData("■ Nouveautés", NotesLineKind.Heading, 0, null, "Nouveautés")]
    [InlineData("- Un élément", NotesLineKind.Bullet, 0, null, "Un élément")]
    [InlineData("    • Sous-élément", NotesLineKind.Bullet, 1, null, "Sous-élément")]
    [InlineData("-5 % sur le fret", NotesLineKind.Paragraph, 0, null, "-5 % sur le fret")]
    [InlineData("CONVOI DU JEUDI", NotesLineKind.Heading, 0, null, "CONVOI DU JEUDI")]
    [InlineData("  ATTENTION (à lire)", NotesLineKind.Note, 0, null, "ATTENTION (à lire)")]
    [InlineData("  Serveur : Nord", NotesLineKind.Detail, 1, "Serveur", "Serveur : Nord")]
    [InlineData("        Une phrase vraiment très longue ici : suite", NotesLineKind.Detail, 2, null, "Une phrase vraiment très longue ici : suite")]
    [InlineData("  Heure:20 h", NotesLineKind.Detail, 1, null, "Heure:20 h")]
    [InlineData("OK", NotesLineKind.Paragraph, 0, null, "OK")]
    public void Each_notes_line_is_laid_out_from_its_own_shape(string line, NotesLineKind kind, int level, string? label, string text)
    {
        // A paragraph and a blank line come before the line under test, so it is parsed after
        // other content; only the last parsed line is compared.
        var read = NotesText.Parse("Intro.\n\n" + line + "\n").Last();

        Assert.Equal(new NotesLine(kind, text, level, label), read);
    }

    [Theory]
    [InlineData("Version : 1.53", "Version", null, "L:Version : |:1.53|")]
    [InlineData("Version : 1.53", "Version", "sion : 1", "L:Ver|LM:sion : |M:1|:.53|")]
    [InlineData("Vérifie le réseau", null, "VERIF", "M:Vérif|:ie le réseau|")]
    [InlineData("aaa", null, "aa", "M:aa|:a|")]
    [InlineData("Élève à l'ÉCOLE", null, "ecole", ":Élève à l'|M:ÉCOLE|")]
    [InlineData("rien", null, "x", ":rien|")]
    [InlineData("", null, "x", "")]
    public void Segments_split_where_the_label_ends_and_where_a_folded_match_begins_or_ends(string text, string? label,
        string? query, string expected)
    {
        var line = new NotesLine(NotesLineKind.Detail, text, 1, label);

        // The query is folded before use. For "aa" in "aaa" there is one match and then the rest,
        // so matches do not overlap.
        Assert.Equal(expected, Marked(NotesText.Segments(line, query is null ? null : NotesText.Fold(query))));
        // Folding keeps the length, so offsets found in the folded text apply directly to the
        // original.
        Assert.Equal(text.Length, NotesText.Fold(text).Length);
    }

    [Theory]
    [InlineData("", "B")]
    [InlineData("B", "D")]
    [InlineData("B D", null)]
    [InlineData("Z", "B")]
    public void The_popup_is_the_first_news_marked_popup_that_was_not_acknowledged(string acknowledged, string? title)
    {
        NewsItem[] news = [Item("1", "A", false), Item("2", "B", true), Item("3", "C", false), Item("4", "D", true)];
        // Titles of listed items become their real keys through KeyOf. The unknown "Z" passes
        // through as a raw key that matches nothing.
        var keys = acknowledged.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(key => news.FirstOrDefault(item => item.Title == key) is { } item ? NewsPopups.KeyOf(item) : key).ToList();

        Assert.Equal(title, NewsPopups.ToShow(news, keys)?.Title);
        Assert.Null(NewsPopups.ToShow(news, NewsPopups.Acknowledge(news, keys)));
    }

    [Fact]
    public void Acknowledged_keys_keep_the_newest_hundred_with_the_bulletin_s_popups_last()
    {
        // Trace: 105 old keys plus "2|B" make 106. Keeping the newest hundred drops old|0 to
        // old|5, so old|6 leads. The key for B, present in the news twice, moves to the end
        // exactly once.
        var old = Enumerable.Range(0, 105).Select(index => $"old|{index}").ToList();
        NewsItem[] news = [Item("2", "B", true), Item("2", "B", true), Item("3", "C", false)];

        var kept = NewsPopups.Acknowledge(news, [.. old, "2|B"]);

        Assert.Equal(NewsPopups.RememberedLimit, kept.Count);
        Assert.Equal("2|B", kept[^1]);
        Assert.Equal("old|6", kept[0]);
        Assert.Single(kept, key => key == "2|B");
    }

    [Theory]
    [InlineData("notes/a.txt", "texte", "texte", true)]
    [InlineData("notes/a.txt", "texte", "autre", false)]
    [InlineData("notes/a.txt", null, "texte", false)]
    [InlineData("../a.txt", "texte", "texte", false)]
    public async Task Notes_beside_a_local_manifest_are_read_only_when_they_are_the_announced_file(string file, string? onDisk,
        string announced, bool read)
    {
        using var folder = new TempFolder();
        using var http = new HttpClient();
        var manifest = folder.Write("site/manifest.json", "{}");
        if (onDisk is not null) folder.Write("site/notes/a.txt", onDisk);
        var bytes = Encoding.UTF8.GetBytes(announced);
        var library = new NewsNotesLibrary(new VerifiedDownloader(http), folder.Combine("cache"), null);

        // The hash is passed in uppercase, so a successful read shows hex case does not matter.
        var reading = library.ReadAsync(new NewsNotes(file, Sha(bytes).ToUpperInvariant(), bytes.Length), manifest, CancellationToken.None);

        if (read) Assert.Equal(announced, await reading);
        else await Assert.ThrowsAsync<NotesUnavailableException>(() => reading);
    }
}
