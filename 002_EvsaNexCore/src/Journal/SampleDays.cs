/*
 * Generates the journal lines for a made-up driving day of four freight jobs, as JSON text
 * records, ending at a given wall-clock time and game minute. Script drives a Writer through a
 * fixed sequence of events, drives, stops and sleeps, and each call adds records to the Writer's
 * list. Those calls move forward its shared clocks, odometer, fuel and rest counter. Lines then
 * numbers the records after lastNumber and shifts their wall times so that the last record falls
 * exactly on end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace EvsaNex.Core.Journal;

/// <summary>
/// Builds a plausible Day file for Settings -&gt; Diagnostics -&gt; Prepare sample day. It is a test asset,
/// not live telemetry: the job deliveries use cargo/company/city names and mass in kilograms because that
/// is what the player sees while driving.
/// </summary>
internal static class SampleDays
{
    /// <summary>
    /// Each simulated tick moves the game clock 5 minutes and the real clock 15 seconds, so a day
    /// of game time plays out in a few real hours.
    /// </summary>
    private const int TickGameMinutes = 5;
    private const int TickRealSeconds = 15;

    /// <summary>
    /// Record numbers run on from lastNumber, so the first line gets lastNumber + 1. Wall times are
    /// counted back from end: if the script's last line sits at real second 3000, start is end
    /// minus 3000 seconds, and each line's wall time is start plus its RealSeconds.
    /// </summary>
    public static IEnumerable<string> Lines(
        ulong session,
        ulong lastNumber,
        DateTimeOffset end,
        uint gameEnd)
    {
        List<Line> script = Script(gameEnd);
        // Script always adds records before returning, so script[^1] exists.
        DateTimeOffset start = end.AddSeconds(-script[^1].RealSeconds);
        // Invariant culture keeps '.' as the decimal separator in the numbers, whatever the
        // machine's locale.
        return script.Select((line, index) => string.Create(
            CultureInfo.InvariantCulture,
            $"{{\"v\":1,\"s\":{session},\"n\":{lastNumber + (ulong)index + 1},\"wall\":{start.AddSeconds(line.RealSeconds).ToUnixTimeSeconds()},"
                + $"\"game\":{line.Game},\"odo\":{line.Odometer:0.0},\"t\":\"{line.Type}\",{line.Data}}}"));
    }

    private static List<Line> Script(uint gameEnd)
    {
        // The day starts 3250 game minutes before gameEnd. The sleeps jump the clock forward, and
        // the final Drive fills in whatever is left.
        Writer writer = new(gameEnd - 3250);
        writer.Event("truck", "\"brand\":\"Kenworth\",\"name\":\"W900\",\"brandId\":\"kenworth\",\"id\":\"vehicle.kenworth.w900\"");
        // Ten minutes at 5 minutes per tick gives two ticks with the engine off.
        writer.Stop(10, engine: false);

        // About 5h to Tacoma with Bois d'oeuvre, with an avoid-weighing fine on the way.
        writer.Event("job.started", ToTacoma);
        writer.Stop(30);
        // 120 minutes gives 24 ticks. A jake of 0.1 marks ticks where i % 10 is 0, which are ticks
        // 0, 10 and 20, as engine-braking ticks.
        writer.Drive(120, 96, jake: 0.1);
        writer.Event("fined", "\"offence\":\"avoid_weighing\",\"amount\":700,\"speed\":26.000,\"limit\":29.060");
        writer.Drive(115, 98, jake: 0.15);
        writer.Stop(20);
        writer.Event("job.delivered", "\"revenue\":14210,\"xp\":220,\"cargoDamage\":0.010,\"distanceKm\":233.0,\"gameMinutes\":295,"
            + "\"autoPark\":0,\"autoLoad\":0,\"truckWear\":0.041,\"trailerWear\":0.017");
        writer.Stop(60);

        // The longest leg: 512km, a refuel, a toll, a speeding camera and a night's rest.
        writer.Event("job.started", ToSpokane);
        writer.Stop(25);
        writer.Drive(150, 92, jake: 0.2, brakeTemperature: 175);
        writer.Stop(10, engine: false);
        // The third argument adds 380 litres to the Writer's running fuel.
        writer.Event("refuel", "\"litres\":380.000,\"after\":538.000", 380);
        writer.Stop(5, engine: false);
        writer.Drive(70, 95, jake: 0.12);
        writer.Event("tollgate", "\"amount\":18");
        writer.Drive(60, 97);
        writer.Stop(15, engine: false);
        // A sleep of 530 minutes jumps the game clock but writes only a single tick.
        writer.Sleep(8 * 60 + 50);
        writer.Stop(30);
        writer.Drive(150, 104, jake: 0.08);
        writer.Drive(25, 116);
        writer.Event("fined", "\"offence\":\"speeding_camera\",\"amount\":350,\"speed\":32.200,\"limit\":29.060");
        writer.Drive(60, 97, jake: 0.25, brakeTemperature: 210);
        writer.Stop(25);
        writer.Event("job.delivered", "\"revenue\":38640,\"xp\":610,\"cargoDamage\":0.048,\"distanceKm\":512.0,\"gameMinutes\":1210,"
            + "\"autoPark\":0,\"autoLoad\":0,\"truckWear\":0.379,\"trailerWear\":0.182");
        writer.Stop(45, engine: false);

        writer.Event("job.started", ToPortland);
        writer.Stop(30);
        writer.Drive(200, 99, jake: 0.14);
        writer.Event("tollgate", "\"amount\":24");
        writer.Drive(100, 101, jake: 0.1);
        writer.Stop(10, engine: false);
        writer.Event("refuel", "\"litres\":450.000,\"after\":540.000", 450);
        writer.Stop(10, engine: false);
        writer.Drive(115, 96);
        writer.Stop(15, engine: false);
        // This is an absolute game minute: gameEnd - 1090 + 360, which is gameEnd - 730.
        writer.SleepUntil(gameEnd - (18 * 60 + 10) + 6 * 60);
        writer.Stop(30);
        writer.Drive(130, 98, jake: 0.12);
        writer.Event("fined", "\"offence\":\"crash\",\"amount\":900,\"speed\":19.200,\"limit\":0.000");
        writer.Drive(140, 100, jake: 0.1, brakeTemperature: 190);
        writer.Event("job.delivered", "\"revenue\":27400,\"xp\":505,\"cargoDamage\":0.021,\"distanceKm\":565.0,\"gameMinutes\":1090,"
            + "\"autoPark\":0,\"autoLoad\":0,\"truckWear\":0.112,\"trailerWear\":0.064");
        writer.Stop(45, engine: false);

        writer.Event("job.started", ToSeattle);
        writer.Stop(15);
        writer.Drive(260, 97, jake: 0.16);
        writer.Stop(10);
        writer.Event("tollgate", "\"amount\":12");
        writer.Stop(10);
        // The remaining game minutes go into one last drive. Drive runs minutes / 5 ticks and
        // drops any remainder, so the last tick can land up to 4 minutes short of gameEnd.
        writer.Drive(gameEnd - writer.Game, 95, jake: 0.1);

        return writer.Lines;
    }

    /// <summary>
    /// These are job payloads that are spliced in as the data part of the job.started events.
    /// </summary>
    private const string ToSpokane = "\"cargo\":\"Chariot-élévateur pour conteneurs\",\"massKg\":53800,\"sourceCity\":\"Tacoma\",\"sourceCompany\":\"Port of Tacoma\",\"destinationCity\":\"Spokane\"" +
        ",\"destinationCompany\":\"Rail Export\",\"income\":38640,\"plannedKm\":512,\"deadline\":0,\"market\":\"cargo_market\",\"special\":0";
    private const string ToSeattle = "\"cargo\":\"Bois d'œuvre\",\"massKg\":20500,\"sourceCity\":\"Portland\",\"sourceCompany\":\"Deepgrove\",\"destinationCity\":\"Seattle\"" +
        ",\"destinationCompany\":\"Sell Goods\",\"income\":14980,\"plannedKm\":279,\"deadline\":0,\"market\":\"freight_market\",\"special\":0";
    private const string ToPortland = "\"cargo\":\"Pommes de terre\",\"massKg\":21300,\"sourceCity\":\"Spokane\",\"sourceCompany\":\"Bushnell Farms\",\"destinationCity\":\"Portland\"" +
        ",\"destinationCompany\":\"Farmer's Barn\",\"income\":27400,\"plannedKm\":565,\"deadline\":0,\"market\":\"freight_market\",\"special\":0";
    private const string ToTacoma = "\"cargo\":\"Bois d'œuvre\",\"massKg\":20500,\"sourceCity\":\"Portland\",\"sourceCompany\":\"Deepgrove\",\"destinationCity\":\"Tacoma\"" +
        ",\"destinationCompany\":\"Port of Tacoma\",\"income\":14210,\"plannedKm\":233,\"deadline\":0,\"market\":\"freight_market\",\"special\":0";

    /// <summary>
    /// RealSeconds counts from the start of the script. Data is a JSON fragment without braces,
    /// which Lines wraps.
    /// </summary>
    private sealed record Line(int RealSeconds, uint Game, double Odometer, string Type, string Data);

    /// <summary>
    /// Holds the running state that every call moves forward: real seconds, game minute, odometer
    /// in km, fuel in litres and remaining rest minutes.
    /// </summary>
    private sealed class Writer(uint game)
    {
        private double _odometer = 182400;
        private double _fuel = 500;
        private int _real;
        /// <summary>
        /// This counts down 5 per tick and stops at 0. A sleep resets it.
        /// </summary>
        private int _rest = 420;

        public List<Line> Lines { get; } = [];
        public uint Game { get; private set; } = game;

        /// <summary>
        /// An event takes one real second and no game time, so it gets a later time than the tick
        /// before it but shares that tick's game minute.
        /// </summary>
        public void Event(string type, string data, double refuel = 0)
        {
            _real++;
            _fuel += refuel;
            Lines.Add(new Line(_real, Game, _odometer, type, data));
        }

        /// <summary>
        /// Speed cycles through -6, 0, +4 and 0 km/h around speedKmh. For 96 that gives 90, 96, 100
        /// and 96. At 90 km/h one tick covers 90 × 5 / 60 = 7.5 km and burns 7.5 × 0.39 litres. The
        /// jake value is the share of every ten ticks that engine-brakes: 0.25 gives i % 10 below
        /// 2.5, which is three ticks. Those ticks report brakeTemperature, and the others report
        /// 60% of it.
        /// </summary>
        public void Drive(long minutes, double speedKmh, double limitKmh = 105, double jake = 0, double brakeTemperature = 120)
        {
            for (int i = 0; i < minutes / TickGameMinutes; i++)
            {
                double speed = speedKmh + (i % 4 == 0 ? -6 : i % 4 == 2 ? 4 : 0);
                double km = speed * TickGameMinutes / 60.0;
                _odometer += km;
                _fuel -= km * 0.39;
                int engineBrakeSeconds = i % 10 < jake * 10 ? 12 : 0;
                Tick(speed, limitKmh, engine: true, engineBrakeSeconds,
                    engineBrakeSeconds > 0 ? brakeTemperature : brakeTemperature * 0.6);
            }
        }

        /// <summary>
        /// Writes stationary ticks with a fixed brake temperature of 45. Integer division again
        /// drops any leftover minutes.
        /// </summary>
        public void Stop(long minutes, bool engine = true)
        {
            for (int i = 0; i < minutes / TickGameMinutes; i++)
            {
                Tick(0, 0, engine, 0, 45);
            }
        }

        public void Sleep(int minutes)
        {
            SleepUntil(Game + minutes);
        }

        /// <summary>
        /// Game is set 5 minutes short of the target, so the single Tick's +5 lands exactly on
        /// gameMinute. Rest starts at 665, and the tick's -5 leaves 660, which is 11 hours; that
        /// value stays for the ticks that follow.
        /// </summary>
        public void SleepUntil(long gameMinute)
        {
            _rest = 11 * 60 + 5;
            Game = (uint)gameMinute - TickGameMinutes;
            Tick(0, 0, engine: false, 0, 30);
            _rest = 11 * 60;
        }

        /// <summary>
        /// Speeds are stored in km/h and written in m/s, divided by 3.6. The truck value and rpm
        /// depend on the engine: 1380 rpm when moving, 650 when idling, 0 when the engine is off.
        /// Gear 12 is written only when moving. The maximums are written 12 degrees and 3 km/h
        /// above the current values.
        /// </summary>
        private void Tick(double speedKmh, double limitKmh, bool engine, double engineBrakeSeconds, double brakeTemperature)
        {
            _real += TickRealSeconds;
            Game += TickGameMinutes;
            _rest = Math.Max(0, _rest - TickGameMinutes);
            bool moving = speedKmh > 0;
            Lines.Add(new Line(_real, Game, _odometer, "tick", string.Create(CultureInfo.InvariantCulture,
                $"\"speed\":{speedKmh / 3.6:0.000},\"limit\":{limitKmh / 3.6:0.000},\"truck\":{(engine ? 259 : 256)},\"rest\":{_rest},\"fuel\":{_fuel:0.000},"
                + $"\"rpm\":{(moving ? 1380 : engine ? 650 : 0)},\"gear\":{(moving ? 12 : 0)},\"engineBrake\":{(engineBrakeSeconds > 0 ? 1 : 0)},\"retarder\":0,"
                + $"\"brakeTemp\":{brakeTemperature:0.0},\"cruise\":{(moving ? speedKmh / 3.6 : 0):0.000},\"fuelAvg\":0.390,\"engineBrakeSeconds\":{engineBrakeSeconds:0.000},"
                + $"\"brakeTempMax\":{brakeTemperature + 12:0.0},\"speedMax\":{(speedKmh + 3) / 3.6:0.000}")));
        }
    }
}
