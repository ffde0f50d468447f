/*
 * Tests cover the troubleshooter, which reads the game log and the last crash report, matches them
 * against rules and returns a main cause plus others. They also cover the staff pack that bundles
 * redacted files, the validation of rule files, and LogRedaction. Most tests go through Diagnose,
 * which wraps a log text, an optional crash text read with GameCrashFile.ReadLast and an optional
 * manifest into a TroubleshootInput, answered in French. LogStart gives every made log a start
 * time, a game version and a mounted profile path, which the session-matching, version and
 * redaction checks rely on.
 */
using System.Text.Json.Nodes;
using EvsaNex.Core.Game;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Tests.Support;
using EvsaNex.Core.Troubleshoot;

namespace EvsaNex.Core.Tests;

public sealed class TroubleshootTests
{
    /// <summary>
    /// The header's time is compared with a crash report's time to decide whether the crash belongs
    /// to this session. The mounted path holds an account folder and a profile folder for redaction
    /// to hide.
    /// </summary>
    private const string LogStart = "********** : log created on : Friday January 31 2025 @ 14:25:01\r\n" +
        "00:00:00.010 : American Truck Simulator init ver.1.53.2.3s (rev. 9f1)\r\n" +
        "00:00:00.030 : [fs] mounting C:\\Users\\Marcel\\Documents\\American Truck Simulator\\profiles\\4D6172636C\\profile.sii\r\n";

    /// <summary>
    /// Stamped ten minutes after LogStart's header, so it counts as this session's crash.
    /// </summary>
    private const string Crash = "Crash log created on: Fri Jan 31 14:35:10 2025\r\nBuild: ATS 1.53.2.3s\r\n";

    /// <summary>
    /// An empty crash string stands for no crash report at all.
    /// </summary>
    private static Diagnosis Diagnose(string log, string crash = "", CommunityManifest? manifest = null) =>
        Troubleshooter.Diagnose(new TroubleshootInput(log, crash == "" ? null : GameCrashFile.ReadLast(crash), manifest, false), "fr");

    [Fact]
    public void The_built_in_rules_blame_the_graphics_driver_of_the_last_crash_and_the_staff_pack_hides_the_user()
    {
        using var folder = new TempFolder();
        var docs = folder.Combine("docs");
        folder.Write("docs/game.log.txt", LogStart + "00:10:00.000 : [sys] Saving game.\r\n");
        // Two reports separated by "---": an older out-of-memory one and the current access
        // violation. Only the last must be read, which is why no memory-exhaustion rule shows up
        // below.
        folder.Write("docs/game.crash.txt",
            "Crash log created on: Thu Jan 30 20:00:00 2025\r\nException code: C0000017 OUT_OF_MEMORY\r\n\r\n---\r\n" +
            Crash + "Exception code: C0000005 ACCESS_VIOLATION\r\n" +
            @"Fault address: 00007FF8A1B2C3D4 01:000123 C:\Windows\System32\DriverStore\nv_dispi.inf\nvwgf2umx.dll" + "\r\n" +
            "Call stack (RTL):\r\n" +
            @"00007FF6000AAAA0 01:000456 C:\Users\Marcel\Games\ATS\bin\win_x64\amtrucks.exe" + "\r\n");
        var log = GameLogFile.Read(docs)!;
        var crash = GameCrashFile.ReadLastIn(docs);

        var diagnosis = Troubleshooter.Diagnose(new TroubleshootInput(log.Text, crash, null, false), "fr", TroubleshootRules.BuiltIn);

        Assert.Equal((SessionEnd.Crash, true), (diagnosis.End, diagnosis.CrashIsFromThisSession));
        Assert.Equal("pilote-graphique", diagnosis.Main.RuleId);
        // The fault module under the driver store decides the main cause, and the access violation
        // alone yields the one other rule.
        Assert.Contains("Le plantage passe par nvwgf2umx.dll,", diagnosis.Main.Say);
        Assert.Equal(["Fault: nvwgf2umx.dll"], diagnosis.Main.Evidence);
        Assert.Equal(["acces-memoire"], diagnosis.Others.Select(other => other.RuleId));

        // The account name passed last is what the pack must scrub from every file.
        var plan = StaffPack.Plan(new StaffPackInput(log.Text, crash, null, "1.0", DateTimeOffset.Now, diagnosis, null, "Marcel"));
        Assert.Equal([StaffPack.ResumeName, StaffPack.GameLogName, StaffPack.CrashName], plan.Files.Select(file => file.Name));
        Assert.All(plan.Files, file => Assert.DoesNotContain("Marcel", file.Text));
        // Files[1] is the game log, in which the user and profile folders become placeholders.
        Assert.Contains(@"C:\Users\<utilisateur>\Documents\American Truck Simulator\profiles\<profil>\", plan.Files[1].Text);
    }

    [Theory]
    [InlineData("00:10:00.000 : [dx11] DXGI_ERROR_DEVICE_REMOVED\r\n", "", "carte-graphique-perdue", "DXGI_ERROR_DEVICE_REMOVED")]
    [InlineData("00:10:00.000 : [sys] Out of memory\r\n", "", "memoire-epuisee", "Out of memory")]
    [InlineData("", "Exception code: c0000017 OUT_OF_MEMORY\r\n", "memoire-epuisee", "Exception code: C0000017 OUT_OF_MEMORY")]
    [InlineData("", "Call stack (RTL):\r\n00007FF8A1B2C3D4 01:000123 D:\\ATS\\bin\\win_x64\\dxgi.dll\r\n", "injecteur-graphique", "dxgi.dll")]
    [InlineData("", "Call stack (RTL):\r\n00007FF8A1B2C3D4 01:000123 D:\\ATS\\bin\\win_x64\\plugins\\telemetry.dll\r\n", "plugin-du-jeu", "telemetry.dll")]
    [InlineData("00:00:00.040 : [mem] physical total: 3072M\r\n", "", "memoire-trop-petite", "Ton PC a 3 Go de mémoire. American Truck Simulator en demande au moins 4 Go, et 8 Go")]
    public void Each_built_in_rule_finds_its_cause_in_a_made_log_or_crash(string logLines, string crashLines, string ruleId, string shown)
    {
        var diagnosis = Diagnose(LogStart + logLines, crashLines == "" ? "" : Crash + crashLines);

        Assert.Equal(ruleId, diagnosis.Main.RuleId);
        // Say and Evidence are joined, so a case may find its text in either.
        Assert.Contains(shown, diagnosis.Main.Say + string.Join(' ', diagnosis.Main.Evidence));
    }

    [Fact]
    public async Task A_game_version_other_than_the_server_one_is_named_with_both_versions()
    {
        using var folder = new TempFolder();
        var path = folder.Write("manifest.json", """{ "schemaVersion": 1, "communityName": "C", "game": { "requiredVersion": "1.54", "maxConvoySize": 128 }, "mods": [] }""");
        var manifest = await new ManifestLoader(new HttpClient()).LoadAsync(path, CancellationToken.None);

        var diagnosis = Diagnose(LogStart, manifest: manifest);

        Assert.Equal("version-du-jeu", diagnosis.Main.RuleId);
        Assert.StartsWith("Ton jeu tourne en version 1.53.2.3s, le serveur demande la 1.54.", diagnosis.Main.Say);
        Assert.Equal("inconnu", Diagnose(LogStart, manifest: manifest with { Game = manifest.Game with { RequiredVersion = "1.53" } }).Main.RuleId);
    }

    [Fact]
    public void A_crash_left_by_an_older_session_is_reported_but_not_blamed_on_a_clean_one()
    {
        // The log ends with a clean shutdown, and the crash report is stamped the evening before
        // the log began. The report is kept in the diagnosis but not treated as this session's.
        var diagnosis = Diagnose(LogStart + "00:20:00.000 : [sys] Process manager shutdown.\r\n",
            "Crash log created on: Thu Jan 30 20:00:00 2025\r\nException code: C0000005 ACCESS_VIOLATION\r\n");

        Assert.Equal((SessionEnd.Clean, false), (diagnosis.End, diagnosis.CrashIsFromThisSession));
        Assert.NotNull(diagnosis.Crash);
        // The unknown cause is marked not known and flagged for staff, and its last step must hold
        // the public forum address.
        Assert.Equal(("inconnu", false, true), (diagnosis.Main.RuleId, diagnosis.Main.IsKnown, diagnosis.Main.Staff));
        Assert.Contains("https://forum.scssoft.com/", diagnosis.Main.Steps[^1]);
        Assert.Empty(diagnosis.Others);
    }

    [Theory]
    [InlineData("needs", "unknown predicate")]
    [InlineData("action", "unknown action")]
    [InlineData("id", "is there twice")]
    [InlineData("placeholder", "is not declared")]
    [InlineData("steps", "same list length")]
    [InlineData("pattern", "bad pattern")]
    public void A_rules_file_with_a_fault_is_refused_with_the_rule_named(string fault, string message)
    {
        // Each case starts from the built-in rules JSON and breaks one thing, so the refusal can
        // only come from that change. The pattern case puts an unbalanced regex into the fifth
        // rule's conditions.
        var root = JsonNode.Parse(TroubleshootRules.BuiltInBytes())!;
        var rules = root["rules"]!.AsArray();
        switch (fault)
        {
            case "needs": rules[0]!["needs"] = new JsonArray("inventé"); break;
            case "action": rules[0]!["action"] = "runCode"; break;
            case "id": rules[1]!["id"] = "version-du-jeu"; break;
            case "placeholder": rules[0]!["title"]!["fr"] = "{secret}"; break;
            case "steps": rules[0]!["steps"]!["en"]!.AsArray().RemoveAt(0); break;
            case "pattern": rules[4]!["when"] = new JsonArray(new JsonObject { ["log"] = "(" }); break;
        }

        // Parse must throw InvalidDataException, with a message that names the fault.
        var refusal = Assert.Throws<InvalidDataException>(() => TroubleshootRules.Parse(root.ToJsonString()));
        Assert.Contains(message, refusal.Message);
    }

    [Theory]
    [InlineData(@"C:\Users\Marcel\Documents\x.txt", "Marcel", @"C:\Users\<utilisateur>\Documents\x.txt")]
    [InlineData("d:/users/Bob/a", "Bob", "d:/users/<utilisateur>/a")]
    [InlineData("id 76561198000000001, 176561198000000001", "Marcel", "id <steamid>, 176561198000000001")]
    [InlineData("/profiles/4D6172636C/game.sii", "Marcel", "/profiles/<profil>/game.sii")]
    [InlineData("New profile selected: 'Le Routier'", "Marcel", "New profile selected: '<profil>'")]
    [InlineData("Marcel, Marcelle, MARCEL", "Marcel", "<utilisateur>, Marcelle, <utilisateur>")]
    [InlineData("Léo et Léon", "Léo", "Léo et Léon")]
    [InlineData("[MP] Marcel_99 connected, client_id = 3", "Zoé", "[MP] <joueur> connected, client_id = 3")]
    public void LogRedaction_hides_who_the_player_is(string line, string user, string expected) =>
        Assert.Equal(expected, LogRedaction.Clean(line, user));
}
