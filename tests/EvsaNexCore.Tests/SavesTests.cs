/*
 * Covers reading game saves: finding the newest settled game.sii among detected profiles, telling
 * text saves from binary or unknown ones by their first bytes, parsing text into named units of
 * fields, and summarising money, experience, fleet and loans. The sample save links economy to
 * bank and player, and bank to two loans by unit name, so the summary only comes out right when
 * those links are followed.
 */
using System.Text;
using EvsaNex.Core.Saves;
using EvsaNex.Core.Tests.Support;

namespace EvsaNex.Core.Tests;

public sealed class SavesTests
{
    /// <summary>
    /// Loan 2b0 has only an amount, so its original value must fall back to that amount; the two
    /// garages differ in status, so only one counts.
    /// </summary>
    private const string Save = """
        SiiNunit
        {
        economy : _nameless.1c0 {
         bank: _nameless.1b0
         player: _nameless.1a0
         experience_points: 52000
         game_time: 43210
        }

        bank : _nameless.1b0 {
         money_account: 125000
         loans: 2
         loans[0]: _nameless.2a0
         loans[1]: _nameless.2b0
        }

        bank_loan : _nameless.2a0 {
         amount: 40000
         original_amount: 100000
         interest_rate: &3dcccccd
         duration: 365
        }

        bank_loan : _nameless.2b0 {
         amount: 10000
        }

        player : _nameless.1a0 {
         trucks: 3
         trucks[0]: _nameless.3a0
         drivers: 2
        }

        garage : garage.dallas {
         status: 2
        }

        garage : garage.austin {
         status: 0
        }
        }
        """;

    [Fact]
    public void The_latest_settled_text_save_reads_into_its_summary()
    {
        using var game = new MadeGame();
        var now = DateTimeOffset.UtcNow;
        string SaveIn(string slot, TimeSpan age, string text)
        {
            // The write time is set explicitly so each slot's age is controlled relative to now.
            var path = game.Folder.Write(Path.Combine(game.ProfileFolder, "save", slot, "game.sii"), text);
            File.SetLastWriteTimeUtc(path, (now - age).UtcDateTime);
            return path;
        }
        // Slot 1 is two hours old, the autosave ten minutes, and the quicksave one second, too
        // recent to count as settled. The autosave is therefore expected even though it is not the
        // newest file.
        SaveIn("1", TimeSpan.FromHours(2), "SiiNunit\n{\n}\n");
        // CRLF line endings check that the parser accepts Windows line breaks.
        var autosave = SaveIn("autosave", TimeSpan.FromMinutes(10), Save.Replace("\n", "\r\n"));
        SaveIn("quicksave", TimeSpan.FromSeconds(1), "being written");
        var environment = game.Detector().Detect();

        var save = SaveReader.FindLatest(environment.Profiles, now);
        var (content, text) = SaveReader.Open(File.ReadAllBytes(save.Path));
        var units = SaveReader.Parse(text!);

        Assert.Equal(autosave, save.Path);
        Assert.Equal(MadeGame.ProfileName, save.Profile.Name);
        Assert.Equal(SaveContent.Text, content);
        // Loans sum to 40000 + 10000 = 50000; of the two garages only the one with a non-zero
        // status counts.
        Assert.Equal(new SaveSummary(125000, 52000, 43210, 3, 1, 2, 2, 50000), SaveReader.Summarise(units));
        var company = CompanyReader.Read(units, save.WrittenAt, save.Profile.FolderName);
        // Garages keep file order and take their city from the unit name after "garage.".
        Assert.Equal(["dallas", "austin"], company.Garages.Select(garage => garage.City));
        // The interest rate is asserted as 0.1 to six decimal places.
        Assert.Equal(0.1, company.Loans[0].AnnualRate, 6);
        Assert.Equal(100000, company.Loans[0].Original);
        Assert.Equal(10000, company.Loans[1].Original);
    }

    [Fact]
    public void No_save_is_found_in_profiles_without_a_settled_one()
    {
        using var game = new MadeGame();
        // The autosave is written just now, so it is not yet settled at the current time, but it
        // is three seconds after its write. An info.sii in slot 1 never counts as a save.
        var fresh = game.Folder.Write(Path.Combine(game.ProfileFolder, "save", "autosave", "game.sii"), Save);
        game.Folder.Write(Path.Combine(game.ProfileFolder, "save", "1", "info.sii"), Save);

        Assert.Null(SaveReader.FindLatest(game.Detector().Detect().Profiles, DateTimeOffset.UtcNow));
        Assert.NotNull(SaveReader.FindLatest(game.Detector().Detect().Profiles, File.GetLastWriteTimeUtc(fresh).AddSeconds(3)));
        // No profiles gives null rather than an error.
        Assert.Null(SaveReader.FindLatest([], DateTimeOffset.UtcNow));
    }

    [Theory]
    [InlineData("SiiNunit\n{\n}\n", SaveContent.Text)]
    [InlineData("BSII\u0003\0\0\0", SaveContent.Binary)]
    [InlineData("ScsC\u0001", SaveContent.Unknown)]
    [InlineData("ScsC-----------------------------------------------------------------------", SaveContent.Unknown)]
    [InlineData("<?xml version=\"1.0\"?>", SaveContent.Unknown)]
    [InlineData("", SaveContent.Unknown)]
    public void Open_tells_the_save_format_and_hands_back_only_text(string file, SaveContent format)
    {
        // Latin1 maps each char to one byte, so control bytes in the signatures reach Open
        // unchanged.
        var (content, text) = SaveReader.Open(Encoding.Latin1.GetBytes(file));

        Assert.Equal(format, content);
        // "SiiNunit" marks text and "BSII" binary; other signatures, XML or empty content are
        // Unknown. Text is returned only for Text saves.
        Assert.Equal(format == SaveContent.Text ? file : null, text);
    }

    [Fact]
    public void Parse_keeps_closed_units_in_order_and_the_last_write_of_a_field()
    {
        // A repeated field keeps its last value, and a colon inside a quoted value stays in it. A
        // line without a brace is skipped, and the final bank unit is dropped because it never
        // closes.
        var units = SaveReader.Parse("""
            SiiNunit
            {
            job_info : _nameless.1 {
             cargo: "cargo.logs"
             note: "12:30 départ"
             cargo: "cargo.milk"
            }
            stray line : without brace
            company : company.volatile.gal_oil_gst.austin {
             permanent_data: company.permanent.gal_oil_gst
            }
            bank : _nameless.2 {
             money_account: 99
            """);

        Assert.Equal(["job_info", "company"], units.Select(unit => unit.Type));
        Assert.Equal("cargo.milk", units[0].Text("cargo"));
        Assert.Equal("12:30 départ", units[0].Text("note"));
        Assert.Equal("company.volatile.gal_oil_gst.austin", units[1].Name);
    }

    [Theory]
    [InlineData("company : c.1 {\n money_account: 42\n}\n", 42L, null, null, 0)]
    [InlineData("bank : b {\n money_account: -1500\n}\nplayer : p {\n trucks: x\n}\n", -1500L, null, null, 0)]
    [InlineData("garage : g.a {\n status: 1\n}\ngarage : g.b {\n}\nbank_loan : l {\n amount: 7\n}\n", null, null, 1, 7)]
    public void Summarise_falls_back_when_units_are_missing_or_malformed(
        string text, long? money, int? trucks, int? garages, long loanAmount)
    {
        // Money is taken from a money_account even on a non-bank unit, and negative amounts are
        // kept. A non-numeric truck count gives null. Garages are counted when garage units exist:
        // status 1 plus one with no status gives 1. Loans sum to 0 when there are none.
        var summary = SaveReader.Summarise(SaveReader.Parse(text));

        Assert.Equal(money, summary.Money);
        Assert.Equal(trucks, summary.Trucks);
        Assert.Equal(garages, summary.Garages);
        Assert.Equal(loanAmount, summary.LoanAmount);
        Assert.Null(summary.Experience);
    }
}
