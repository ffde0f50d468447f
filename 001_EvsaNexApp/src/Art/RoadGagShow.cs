/*
 * Stages short scripted gags on a two-lane road: crashes, a tow, a moose crossing, a jackknife, a
 * speed trap, a lamp-post swerve, a lost trailer and a honk. Each gag builds its vehicles, walkers
 * and moose, then scripts their movement as Track timelines in stage coordinates. Speech bubbles,
 * puffs, sparks and flashing lamps are handed to GagStage.Play as soon as they are built. The
 * moving actors are handed over only through Commit, once their whole script is written. A stage x
 * equals a screen x plus 22 units per second of elapsed time (see ScreenToStage), so StopFor,
 * ExitLeft and ExitRight solve for where a moving vehicle will show on screen at a given moment.
 * Many literals are a unit length times a lane scale, such as 40.59 = DoorFromNose 123 × NearScale
 * 0.33.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using EvsaNex.Core.Art;

namespace EvsaNex.App.Art;

internal sealed class RoadGagShow
{
    /// <summary>
    /// Target for every placement and playback call; shared by all actors built here, including
    /// each MooseActor.
    /// </summary>
    private GagStage _stage;

    /// <summary>
    /// Only used so the lamp-post gag can wobble the scene's lamp at the moment of impact.
    /// </summary>
    private RoadScene _scene;

    /// <summary>
    /// Supplies each bubble's text for a GagCue.
    /// </summary>
    private RoadGagDirector _director;

    /// <summary>
    /// Drives every random choice here: colours through Pick, and whether a truck in a crash or
    /// moose gag has a trailer (Next(3) &gt; 0, two chances in three).
    /// </summary>
    private Random _random;

    /// <summary>
    /// Y of the near lane's road surface; art is placed so its scaled bottom sits on it.
    /// </summary>
    public const double NearGround = 192.0;

    /// <summary>
    /// Y of the far lane's road surface. The far lane is where vehicles face left.
    /// </summary>
    public const double FarGround = 166.0;

    /// <summary>
    /// Scale of near-lane vehicles, so a full rig of RigUnits 748 is 246.84 long on stage.
    /// </summary>
    public const double NearScale = 0.33;

    public const double FarScale = 0.25;

    /// <summary>
    /// Ground line a swerving vehicle climbs to in LampPost; the driver also walks on it there.
    /// </summary>
    public const double LampBase = 152.0;

    /// <summary>
    /// Smallest top any bubble may have; Say and Honk clamp to it.
    /// </summary>
    private const double BubbleCeiling = 132.0;

    /// <summary>
    /// Unscaled lengths and heights of the truck art; multiply by a lane scale for stage units.
    /// </summary>
    private const double RigUnits = 748.0;

    private const double TractorUnits = 308.0;

    private const double TrailerUnits = 517.0;

    private const double VehicleUnitsHigh = 140.0;

    private const double DoorFromNose = 123.0;

    private const double HeadInCab = 90.0;

    /// <summary>
    /// Scale of every walker figure.
    /// </summary>
    private const double FigureScale = 0.5;

    /// <summary>
    /// Walker pace passed to WalkTo in the speed-trap and lost-trailer gags.
    /// </summary>
    private const double WalkSpeed = 70.0;

    /// <summary>
    /// Cab colours; Pick chooses one when a truck gets no explicit body colour.
    /// </summary>
    private static readonly Color[] Bodies = new Color[5]
    {
        RoadGagShow.Rgb(255, 178, 63),
        RoadGagShow.Rgb(255, 75, 58),
        RoadGagShow.Rgb(244, 237, 224),
        RoadGagShow.Rgb(47, 74, 125),
        RoadGagShow.Rgb(127, 147, 184)
    };

    /// <summary>
    /// Trailer box colours; Jackknife picks one and shares it between trailer and tractor.
    /// </summary>
    private static readonly Color[] Boxes = new Color[4]
    {
        RoadGagShow.Rgb(233, 225, 210),
        RoadGagShow.Rgb(58, 69, 92),
        RoadGagShow.Rgb(36, 56, 94),
        RoadGagShow.Rgb(255, 178, 63)
    };

    private static readonly Color[] Shirts = new Color[4]
    {
        RoadGagShow.Rgb(255, 178, 63),
        RoadGagShow.Rgb(255, 75, 58),
        RoadGagShow.Rgb(127, 147, 184),
        RoadGagShow.Rgb(233, 225, 210)
    };

    private static readonly Color[] Caps = new Color[4]
    {
        RoadGagShow.Rgb(255, 75, 58),
        RoadGagShow.Rgb(36, 56, 94),
        RoadGagShow.Rgb(255, 178, 63),
        RoadGagShow.Rgb(20, 35, 61)
    };

    /// <summary>
    /// A moose whose position, visibility and leg angles are each scripted on its own Track. Every
    /// step first levels all tracks to one time through Wait, so position, fade and legs begin and
    /// end together. Commit must come last, because it hands the finished tracks to the stage.
    /// </summary>
    private sealed class MooseActor
    {
        private const double Scale = 0.44550000000000006;

        private readonly GagStage _stage;

        private readonly Canvas _art;

        /// <summary>
        /// Leg rotations produced by RoadCast.Moose, paired by index with _legs.
        /// </summary>
        private readonly RotateTransform[] _legTurns;

        private readonly Track _x;

        private readonly Track _y;

        private readonly Track _shown;

        private readonly Track[] _legs;

        private readonly TranslateTransform _move = new TranslateTransform();

        /// <summary>
        /// Builds a new array of every track on each read, so Wait always covers the legs as well
        /// as the position and opacity tracks.
        /// </summary>
        private Track[] All
        {
            get
            {
                System.Collections.Generic.List<Track> list = new System.Collections.Generic.List<Track>();
                list.Add(_x);
                list.Add(_y);
                list.Add(_shown);
                list.AddRange(_legs);
                return list.ToArray();
            }
        }

        /// <summary>
        /// Starts invisible at (x, y), with all tracks held until appearAt and then a 0.3 s fade
        /// in. x and y are offsets of the translate transform, which runs after the scale, so they
        /// are in unscaled stage units.
        /// </summary>
        public MooseActor(GagStage stage, double x, double y, double appearAt)
        {
            _stage = stage;
            _art = RoadCast.Moose(out _legTurns);
            _art.Opacity = 0.0;
            // Scale first, translate second: the moves from _x and _y are not shrunk by Scale.
            _art.RenderTransform = new TransformGroup
            {
                Children = new TransformCollection
                {
                    new ScaleTransform(Scale, Scale),
                    _move
                }
            };
            // Top = ground − scaled height, so the scaled moose stands on the near ground line
            // when y is 0.
            stage.Place(stage.Near, _art, 0.0, NearGround - _art.Height * Scale);
            _x = new Track(x).HoldUntil(appearAt);
            _y = new Track(y).HoldUntil(appearAt);
            _shown = new Track(0.0).HoldUntil(appearAt).To(1.0, 0.3);
            _legs = _legTurns.Select((RotateTransform _) => new Track(0.0).HoldUntil(appearAt)).ToArray();
        }

        public void WalkTo(double x, double y, double seconds, bool fade)
        {
            Wait();
            double startAt = _x.Time;
            _x.To(x, seconds);
            _y.To(y, seconds);
            // Fading: opacity holds for the first 40% of the walk, then drops to 0 over the last
            // 60%. Not fading: it snaps to 1 in 0.01 s, so the moose stays visible even if it had
            // faded before.
            _shown.HoldUntil(startAt + (fade ? (seconds * 0.4) : 0.0)).To(fade ? 0.0 : 1.0, fade ? (seconds * 0.6) : 0.01);
            for (int i = 0; i < _legs.Length; i++)
            {
                // Neighbouring legs get opposite signs (+14, −14, +14, …), so they swing out of
                // phase.
                int swing = ((i % 2 == 0) ? 14 : (-14));
                _legs[i].Swing(-swing, swing, 0.5, seconds);
            }
            // Levels all tracks again, so a following Wait or WalkTo starts after the slowest
            // track.
            Wait();
        }

        /// <summary>
        /// Holds every track until the later of until and the latest track end. With the default 0
        /// it only aligns the tracks. For example, tracks ending at 3.1 and 4.4 with until 5 are
        /// all held to 5.
        /// </summary>
        public void Wait(double until = 0.0)
        {
            double holdUntil = Math.Max(until, All.Max((Track track) => track.Time));
            Track[] all = All;
            foreach (Track track in all)
            {
                track.HoldUntil(holdUntil);
            }
        }

        /// <summary>
        /// Aligns the tracks, then plays each one on its target: translate X/Y, art opacity, and
        /// each leg's angle.
        /// </summary>
        public void Commit()
        {
            Wait();
            _stage.Play(_move, TranslateTransform.XProperty, _x);
            _stage.Play(_move, TranslateTransform.YProperty, _y);
            _stage.Play(_art, UIElement.OpacityProperty, _shown);
            for (int i = 0; i < _legs.Length; i++)
            {
                _stage.Play(_legTurns[i], RotateTransform.AngleProperty, _legs[i]);
            }
        }
    }

    public RoadGagShow(GagStage stage, RoadScene scene, RoadGagDirector director, Random random)
    {
        _stage = stage;
        _scene = scene;
        _director = director;
        _random = random;
    }

    /// <summary>
    /// Stage width, which the exit and bubble-placement maths treat as the right screen edge.
    /// </summary>
    private double W => _stage.Width;

    /// <summary>
    /// Screen x where a near-lane gag centres its action: 52% of the width, kept at least 380 from
    /// the left and 340 from the right. With W 1000 it is 520. With W 600 the upper bound drops
    /// below 380, so the Math.Max keeps the range valid and the result is 380.
    /// </summary>
    private double NearSpot => Math.Clamp(W * 0.52, 380.0, Math.Max(380.0, W - 340.0));

    private double FarSpot => Math.Clamp(W * 0.58, 380.0, Math.Max(380.0, W - 340.0));

    /// <summary>
    /// The driver of the struck truck walks back to the rear bumper, stomps and shouts, the other
    /// driver apologises from his cab, and then both trucks drive off.
    /// </summary>
    public void FenderBender()
    {
        var (struck, striker, strikerX, collidedAt) = Collision();
        double length = struck.Length;
        // The struck truck faces right, so its door is DoorFromNose × NearScale (40.59) behind its
        // nose at X + length.
        double doorX = struck.X.Value + length - 40.59;
        GagWalker driver = Walker(_stage.Near, NearGround, doorX, facesLeft: false, collidedAt + 0.5);
        // The walk goes 4 units past the struck truck's rear, which is its X because it faces
        // right. 91 is the walking speed given to WalkTo.
        driver.GetOut().Wait(0.2).WalkTo(struck.X.Value - 4.0, 91.0);
        double now = driver.Now;
        driver.Stomp(2.8);
        // The shout is timed from now, when the walk ended, not from when the stomp finished.
        Say(_director.Line(GagCue.Angry), driver.CenterX, driver.HeadTop, now + 0.1, 2.8);
        double strikerCabX = strikerX + striker.Length - 40.59;
        // 162.3 = NearGround − HeadInCab × NearScale, the head height of a driver sitting in a
        // near-lane cab.
        Say(_director.Line(GagCue.Sorry), strikerCabX, 162.3, now + 3.1, 2.0);
        driver.Wait(2.2).WalkTo(doorX, 91.0).GetIn();
        driver.Commit();
        double departAt = driver.Now + 0.3;
        // Departures are 0.8 s apart, so the striker does not pull away on top of the struck
        // truck.
        Leave(struck.Sync(departAt), Speed(NearScale));
        Leave(striker.Sync(departAt + 0.8), Speed(NearScale));
        struck.Commit();
        striker.Commit();
    }

    /// <summary>
    /// After the crash the struck truck drives off at 1.5× speed, the striker smokes, and a
    /// left-facing tow truck comes in from the left edge. It hooks the striker, tilts it, and tows
    /// it off to the left.
    /// </summary>
    public void TowAway()
    {
        var (struck, striker, strikerX, collidedAt) = Collision();
        double cabX = struck.X.Value + struck.Length - 40.59;
        Say(_director.Line(GagCue.Angry), cabX, 162.3, collidedAt + 0.4, 2.2, preferRight: true);
        Leave(struck.Sync(collidedAt + 2.6), Speed(NearScale) * 1.5);
        struck.Commit();
        double smokeX = strikerX + 199.65;
        double[] smokeTimes = new double[3] { collidedAt + 1.3, collidedAt + 2.0, collidedAt + 2.8 };
        foreach (double smokeAt in smokeTimes)
        {
            Puff(smokeX, 147.12, smokeAt, isSmoke: true, 0.6);
        }
        GagVehicle towTruck = TowTruck(out var beacon);
        double towFrom = collidedAt + 2.2;
        double towStop = strikerX - 6.0 - towTruck.Length;
        // Jump places the tow truck just off the left edge at towFrom in stage coordinates. X then
        // rises toward towStop while its art faces left, so its rear reaches the striker first. It
        // stops 6 units behind the striker.
        towTruck.X.HoldUntil(towFrom).Jump(ScreenToStage(0.0 - towTruck.Length - 20.0, towFrom))
            .Cruise(towStop - 80.0, 160.0)
            .Brake(towStop, 160.0);
        double hookedAt = towTruck.X.Time;
        Spark(strikerX - 2.0, 182.0, hookedAt);
        // The pivot is 40 art units from the striker's right end at the full art height, so the
        // tilt lifts its left end.
        striker.TiltAbout(striker.Art.Width - 40.0, VehicleUnitsHigh);
        striker.Sync(hookedAt).Tilt.To(2.5, 0.5, Track.Smooth);
        Say(_director.Line(GagCue.TowAway), towStop + 40.59, 162.3, hookedAt + 0.4, 2.4);
        double departAt = hookedAt + 2.9;
        towTruck.Sync(departAt);
        striker.Sync(departAt);
        double speed = Speed(NearScale, headingLeft: true);
        // Heading left at −64, the pull over 70 units is given 140/64 s. ExitLeft then finds where
        // the striker's right end leaves the screen, and subtracting length and X.Value gives how
        // far its left edge must travel.
        double shift = ExitLeft(striker.X.Value - 70.0 + striker.Length, departAt + 140.0 / -speed, speed) - striker.Length - striker.X.Value;
        // Each track pulls 70 left and then cruises to value + 70 + shift, so both vehicles end at
        // their own start plus the same shift and stay together.
        towTruck.X.Pull(towTruck.X.Value - 70.0, speed).Cruise(towTruck.X.Value + 70.0 + shift, speed);
        striker.X.Pull(striker.X.Value - 70.0, speed).Cruise(striker.X.Value + 70.0 + shift, speed);
        Gone(towTruck);
        // −1 forces the parking jump to the left, the way they both left.
        Gone(striker, -1);
        // The beacon flashes from when the tow truck starts to move until the time the striker's
        // track has reached.
        Flash(beacon, towFrom, striker.X.Time);
        towTruck.Commit();
        striker.Commit();
    }

    /// <summary>
    /// A truck brakes hard for a moose that steps out ahead of it, the driver speaks, the moose
    /// wanders off fading, and the truck leaves.
    /// </summary>
    public void MooseCrossing()
    {
        // Starts at −246.84 = −RigUnits × NearScale, so even a full rig is wholly off the left
        // edge.
        GagVehicle truck = Truck(_stage.Near, facesLeft: false, _random.Next(3) > 0, NearScale, NearGround, -246.84);
        double speed = Speed(NearScale);
        // The stop puts the truck's centre at NearSpot on screen. The last 92 units are scripted
        // as 46 of cruise plus 138/speed seconds of ease-out, 184/speed in all. That is twice the
        // cruise time for 92 units, as StopFor assumes.
        double stopX = StopFor(NearSpot - truck.Length / 2.0, truck.X.Value, speed, 92.0);
        double mooseX = stopX + truck.Length + 34.0;
        Track approach = truck.X.Cruise(stopX - 46.0, speed);
        double duration = 138.0 / speed;
        CubicEase ease = new CubicEase();
        ease.EasingMode = EasingMode.EaseOut;
        approach.To(stopX, duration, ease);
        double stoppedAt = truck.X.Time;
        // Pivot at 708 of the 748 rig units, near the nose, so the 1.4° tilt starting 0.25 s
        // before the stop reads as a nose dip, then it settles in 0.4 s.
        truck.TiltAbout(708.0, VehicleUnitsHigh);
        truck.Sync(stoppedAt - 0.25).Tilt.To(1.4, 0.25, Track.Smooth).To(0.0, 0.4, Track.Smooth);
        // The moose fades in 1.5 s before the stop, 30 left of its mark and 34 lower, then walks
        // up onto its mark 34 ahead of the truck's nose in 1.3 s.
        MooseActor moose = new MooseActor(_stage, mooseX - 30.0, 34.0, stoppedAt - 1.5);
        moose.WalkTo(mooseX, 0.0, 1.3, fade: false);
        double talkAt = stoppedAt + 0.5;
        Say(_director.Line(GagCue.Moose), truck.X.Value + truck.Length - 40.59, 162.3, talkAt, 2.8, preferRight: true);
        // Holds the moose until 3 s after the line starts, then it walks up and right over 1.6 s
        // while fading out.
        moose.Wait(talkAt + 3.0);
        moose.WalkTo(mooseX + 26.0, -24.0, 1.6, fade: true);
        moose.Commit();
        Leave(truck.Sync(talkAt + 3.6), speed);
        truck.Commit();
    }

    /// <summary>
    /// A left-heading rig in the far lane brakes while its trailer swings and skids, throws dust,
    /// then settles. The driver says a line and the rig pulls off left. The tractor and trailer are
    /// separate vehicles that share one box colour.
    /// </summary>
    public void Jackknife()
    {
        double speed = Speed(FarScale, headingLeft: true);
        double trailerOffset = TruckBlueprint.RigOffsets(true).Item1;
        double startX = W + 30.0;
        Color box;
        GagVehicle trailer = Trailer(_stage.Far, facesLeft: true, FarScale, FarGround, startX + trailerOffset * FarScale, out box);
        GagVehicle tractor = Tractor(_stage.Far, facesLeft: true, FarScale, FarGround, startX, Pick(Bodies), box);
        // 93.5 = half of RigUnits × FarScale, so the rig's centre stops at FarSpot on screen.
        double stopX = StopFor(FarSpot - 93.5, startX, speed, 70.0);
        // 140/64 ≈ 2.19 s, which is also the time given to 70 units of braking at 64 under
        // StopFor's rule. The swing therefore spans the tractor's whole braking phase.
        double skid = VehicleUnitsHigh / Math.Abs(speed);
        tractor.X.Cruise(stopX + 70.0, speed).Brake(stopX, speed);
        double swingAt = tractor.X.Time - skid;
        double gap = trailerOffset * FarScale;
        // The three trailer moves take 0.5, 0.3 and 0.2 of skid: overshoot 12 past its place,
        // bounce 5 back, then settle, finishing as the tractor stops.
        trailer.X.Cruise(stopX + 70.0 + gap, speed).To(stopX + gap - 12.0, skid * 0.5, Track.Smooth).To(stopX + gap + 5.0, skid * 0.3, Track.Smooth)
            .To(stopX + gap, skid * 0.2, Track.Smooth);
        trailer.TiltAbout(29.0, 100.0);
        // Four tilt steps of skid × FarScale, a quarter of skid each, also sum to skid.
        trailer.Sync(swingAt).Tilt.To(-5.5, skid * FarScale, Track.Smooth).To(4.0, skid * FarScale, Track.Smooth)
            .To(-1.8, skid * FarScale, Track.Smooth)
            .To(0.0, skid * FarScale, Track.Smooth);
        double[] dustTimes = new double[3]
        {
            swingAt + 0.2,
            swingAt + skid * 0.35,
            swingAt + skid * 0.65
        };
        foreach (double dustAt in dustTimes)
        {
            Puff(stopX + gap + 110.0, 162.0, dustAt, isSmoke: false, 0.55);
        }
        double stoppedAt = tractor.X.Time;
        // 30.75 = DoorFromNose × FarScale from the left-facing nose at stopX. 143.5 = FarGround −
        // HeadInCab × FarScale.
        Say(_director.Line(GagCue.Phew), stopX + 30.75, 143.5, stoppedAt + 0.3, 2.6);
        double departAt = stoppedAt + 3.2;
        tractor.Sync(departAt);
        trailer.Sync(departAt);
        // After the 70-unit pull, the trailer's right end is at stopX − 70 + gap + 129.25, where
        // 129.25 = TrailerUnits × FarScale. ExitLeft gives the right end's final x, and
        // subtracting 129.25 gives the trailer's final X.
        double exitX = ExitLeft(stopX - 70.0 + gap + 129.25, departAt + 140.0 / (0.0 - speed), speed) - 129.25;
        // The tractor ends gap to the left of the trailer's exit, keeping the hitch spacing.
        tractor.X.Pull(stopX - 70.0, speed).Cruise(exitX - gap, speed);
        trailer.X.Pull(stopX - 70.0 + gap, speed).Cruise(exitX, speed);
        Gone(tractor);
        Gone(trailer);
        trailer.Commit();
        tractor.Commit();
    }

    /// <summary>
    /// A red car speeds past with a patrol car chasing. Both stop, the officer writes a ticket,
    /// each driver gets a line, and both cars leave with the patrol's lamps flashing.
    /// </summary>
    public void SpeedTrap()
    {
        // 150 art units × NearScale; both cars start just off the left edge, the patrol 280
        // further back.
        double carLength = 49.5;
        GagVehicle speeder = Car(_stage.Near, CarArt.Civilian(new SolidColorBrush(Rgb(255, 75, 58))), NearScale, 0.0 - carLength - 20.0);
        var firstLamps = new System.Collections.Generic.List<Shape>();
        var secondLamps = new System.Collections.Generic.List<Shape>();
        GagVehicle patrol = Car(_stage.Near, CarArt.Patrol(firstLamps, secondLamps), NearScale, 0.0 - carLength - 300.0);
        // The speeder's stop is solved with its own fixed speed of 272, so it halts at NearSpot on
        // screen. The patrol stops 46 units behind it.
        double stopX = StopFor(NearSpot, speeder.X.Value, 272.0, 90.0);
        double patrolStop = stopX - carLength - 46.0;
        speeder.X.Cruise(stopX - 90.0, 272.0).Brake(stopX, 272.0);
        patrol.X.Cruise(patrolStop - 120.0, 300.0).Brake(patrolStop, 300.0);
        // The officer only appears after the later of the two cars has stopped.
        double stoppedAt = Math.Max(speeder.X.Time, patrol.X.Time);
        // 23.1 = 70 art units × NearScale into the patrol car.
        GagWalker officer = new GagWalker(_stage, _stage.Near, Rgb(36, 56, 94), Rgb(20, 35, 61), FigureScale, NearGround, patrolStop + 23.1, facesLeft: false, stoppedAt + 0.5);
        // 29.04 = 88 art units × NearScale, the same car door offset LostTrailer uses.
        double windowX = stopX + 29.040000000000003;
        officer.GetOut().WalkTo(windowX - 8.0, WalkSpeed);
        double now = officer.Now;
        officer.Write(4.6);
        Say(_director.Line(GagCue.Officer), officer.CenterX, officer.HeadTop, now + 0.1, 2.3);
        Say(_director.Line(GagCue.Speeder), windowX + 6.0, 177.48, now + 2.6, 2.2, preferRight: true);
        officer.WalkTo(patrolStop + 23.1, WalkSpeed).GetIn();
        officer.Commit();
        double departAt = officer.Now + 0.3;
        Leave(speeder.Sync(departAt), Speed(NearScale));
        Leave(patrol.Sync(departAt + 0.6), Speed(NearScale));
        // Two lamp groups with a 0.16 s lag make them alternate.
        var lampSets = new (System.Collections.Generic.List<Shape> lamps, double delay)[2]
        {
            (firstLamps, 0.0),
            (secondLamps, 0.16)
        };
        foreach (var (lamps, delay) in lampSets)
        {
            foreach (Shape lamp in lamps)
            {
                // Flashing starts at time delay, not at departure, so the lamps flash throughout
                // the scene until the patrol's track ends.
                Flash(lamp, delay, patrol.X.Time);
            }
        }
        speeder.Commit();
        patrol.Commit();
    }

    /// <summary>
    /// Replaces the clicked vehicle with a replica that brakes and swerves up onto the lamp line,
    /// clips the pole, and bounces back 3. Its driver gets out, scratches his head and speaks, and
    /// then the vehicle backs off the kerb and drives on.
    /// </summary>
    public void LampPost(RoadVehicle clicked, double poleX)
    {
        // Far-lane vehicles face left, and way is the sign of travel: +1 rightward, −1 leftward.
        bool facesLeft = clicked.IsFar;
        int way = ((!facesLeft) ? 1 : (-1));
        double scale = clicked.Scale;
        double ground = ((!clicked.IsFar) ? NearGround : FarGround);
        // Adds the same 22 units per second that ScreenToStage adds.
        double speed = clicked.Speed + 22.0;
        double x = clicked.X;
        double length = clicked.Length;
        Canvas parent = (clicked.IsFar ? _stage.Far : _stage.Near);
        GagVehicle vehicle = Replica(clicked, parent);
        // Facing right, the nose stops 3 short of the pole. Facing left, the left end stops 3 past
        // it.
        double stopX = ((!facesLeft) ? (poleX - 3.0 - length) : (poleX + 3.0));
        double brakeTime = 1.4;
        // Braking is given twice the cruise time for its distance. If the pole is too close, the
        // braking distance shrinks to fit and the time is recomputed. For example, at 146 the
        // normal distance is 102.2, but with 60 to go it becomes 60 over 120/146 ≈ 0.82 s.
        double brakeDistance = Math.Abs(speed) * brakeTime / 2.0;
        double distance = Math.Abs(stopX - x);
        if (brakeDistance > distance)
        {
            brakeDistance = distance;
            brakeTime = 2.0 * distance / Math.Abs(speed);
        }
        vehicle.X.Cruise(stopX - way * brakeDistance, speed).Brake(stopX, speed);
        double swerveAt = vehicle.X.Time - brakeTime;
        double hit = vehicle.X.Time;
        vehicle.TiltAbout(clicked.ArtLength / 2.0, VehicleUnitsHigh);
        // Y rises from 0 to LampBase − ground (−40 near, −14 far) across the braking, while the
        // tilt dips −5·way and returns.
        vehicle.Y.HoldUntil(swerveAt).To(LampBase - ground, brakeTime, Track.Smooth);
        vehicle.Tilt.HoldUntil(swerveAt).To(-5.0 * way, brakeTime / 2.0, Track.Smooth).To(0.0, brakeTime / 2.0, Track.Smooth);
        // Partway into the swerve the vehicle moves to the far layer, so it draws with the pole
        // line.
        vehicle.MoveTo(_stage.Far, swerveAt + brakeTime * 0.45);
        vehicle.Sync(hit).X.To(stopX - way * 3, 0.15, Track.Smooth);
        Spark(poleX, 140.0, hit);
        Puff(poleX - 14.0, 136.0, hit + 0.05, isSmoke: false, 0.7);
        // The wobble runs at the impact time, using the pole's screen x at that moment.
        _stage.At(hit, delegate
        {
            _scene.WobbleLamp(GagStage.ScreenX(poleX, hit), facesLeft);
        });
        // The door is DoorFromNose × scale behind the nose, which is the right end when facing
        // right and the left end when facing left.
        double doorX = vehicle.X.Value + ((!facesLeft) ? (length - DoorFromNose * scale) : (DoorFromNose * scale));
        GagWalker driver = Walker(_stage.Far, LampBase, doorX, facesLeft, hit + 0.7);
        driver.GetOut().WalkTo(doorX + way * 16, 56.0);
        double now = driver.Now;
        driver.Scratch(3.0);
        Say(_director.Line(GagCue.LampPost), driver.CenterX, driver.HeadTop, now + 0.1, 2.8, !facesLeft);
        driver.WalkTo(doorX, 56.0).GetIn();
        driver.Commit();
        double backAt = driver.Now + 0.3;
        vehicle.Sync(backAt);
        // Backs off by 70% of the braking distance while dropping back to the lane and tilting the
        // other way.
        vehicle.X.To(vehicle.X.Value - way * brakeDistance * 0.7, 1.6, Track.Smooth);
        vehicle.Y.To(0.0, 1.6, Track.Smooth);
        vehicle.Tilt.To(3.0 * way, 0.8, Track.Smooth).To(0.0, 0.8, Track.Smooth);
        // Only a vehicle that came from the near lane returns to the near layer.
        if (!clicked.IsFar)
        {
            vehicle.MoveTo(_stage.Near, backAt + 0.9);
        }
        Leave(vehicle.Sync(backAt + 1.9), speed);
        vehicle.Commit();
    }

    /// <summary>
    /// A rig's trailer comes loose and drifts to a stop while the tractor drives off. A follower (a
    /// replica of next, or a new truck) bumps into it and its driver complains. The tractor then
    /// comes back from the edge it left by, rehitches, and the rig and the follower leave.
    /// </summary>
    public void LostTrailer(RoadVehicle clicked, RoadVehicle? next)
    {
        bool facesLeft = clicked.IsFar;
        int way = ((!facesLeft) ? 1 : (-1));
        double scale = clicked.Scale;
        double ground = ((!clicked.IsFar) ? NearGround : FarGround);
        Canvas layer = (clicked.IsFar ? _stage.Far : _stage.Near);
        double speed = clicked.Speed + 22.0;
        double startX = clicked.X;
        var (trailerOffset, tractorOffset) = TruckBlueprint.RigOffsets(facesLeft);
        // The trailer and tractor are rebuilt as separate vehicles at the rig offsets, keeping the
        // clicked rig's colours.
        GagVehicle trailer = Trailer(layer, facesLeft, scale, ground, startX + trailerOffset * scale, out _, clicked.Trailer);
        GagVehicle tractor = Tractor(layer, facesLeft, scale, ground, startX + tractorOffset * scale, clicked.Body, clicked.Trailer);
        double hitchGap = (tractorOffset - trailerOffset) * scale;
        double hitchX = startX + (facesLeft ? 260.0 : 488.0) * scale;
        // The spark is where the hitch will be after 0.3 s at speed, which is when the trailer
        // stops cruising.
        Spark(hitchX + speed * 0.3, ground - 38.0 * scale, 0.3);
        double driftFrom = trailer.X.Value + speed * 0.3;
        trailer.X.Cruise(driftFrom, speed).Brake(driftFrom + speed * 0.8, speed);
        double trailerX = trailer.X.Value;
        double stoppedAt = trailer.X.Time;
        trailer.TiltAbout(facesLeft ? 452.0 : 65.0, VehicleUnitsHigh);
        trailer.Sync(stoppedAt).Tilt.To(1.6 * way, 0.25, Track.Smooth);
        // The puff is at the trailer's rear end: trailerX − 6 when facing left, or its right end
        // less 30 when facing right.
        Puff(facesLeft ? (trailerX - 6.0) : (trailerX + TrailerUnits * scale - 30.0), ground - 4.0, stoppedAt + 0.15, isSmoke: false, 0.6);
        // The tractor carries straight on to the screen edge and is parked away.
        double tractorExit = Exit(tractor.X.Value, 0.0, speed, tractor.Length);
        tractor.X.Cruise(tractorExit, speed);
        Gone(tractor);
        // With no next vehicle, a new truck starts 400 beyond the screen edge behind the rig.
        GagVehicle follower = ((next != null) ? Replica(next, layer) : Truck(layer, facesLeft, _random.Next(2) == 0, scale, ground, facesLeft ? (W + 400.0) : (0.0 - RigUnits * scale - 400.0)));
        double trailerRear = (facesLeft ? (trailerX + TrailerUnits * scale) : trailerX);
        // The follower stops 1 unit short of the trailer's rear, braking over the last 45.
        double followerStop = (facesLeft ? (trailerRear + 1.0) : (trailerRear - follower.Length - 1.0));
        double followerSpeed = ((next != null) ? (next.Speed + 22.0) : speed);
        double brakeFrom = followerStop - way * 45.0;
        if (next == null)
        {
            // The new truck is teleported to just off the edge at enterAt, chosen so it reaches
            // the trailer about 0.5 s after the trailer stops. If that would be before 0, it
            // enters at 0.
            double enterX = (facesLeft ? (W + 30.0) : (0.0 - follower.Length - 30.0));
            double leadTime = Math.Abs(brakeFrom - enterX) / Math.Abs(followerSpeed) + 0.9;
            double enterAt = Math.Max(0.0, stoppedAt + 0.5 - leadTime);
            follower.X.HoldUntil(enterAt).Jump(ScreenToStage(enterX, enterAt));
        }
        double arrival = follower.X.Time + Math.Abs(brakeFrom - follower.X.Value) / Math.Abs(followerSpeed) + 0.9;
        // It cruises normally only if the brake point is still ahead and it would not arrive
        // before stoppedAt + 0.5. Otherwise it brakes short, at least 4 units on, waits until
        // stoppedAt + 0.6, and then glides in over 0.8 s, so it never reaches the trailer before
        // the trailer has stopped.
        if ((brakeFrom - follower.X.Value) * way > 0.0 && arrival >= stoppedAt + 0.5)
        {
            follower.X.Cruise(brakeFrom, followerSpeed).Brake(followerStop, followerSpeed);
        }
        else
        {
            double brakeTo = follower.X.Value + way * Math.Max(4.0, (brakeFrom - follower.X.Value) * way);
            follower.X.Brake(brakeTo, followerSpeed).HoldUntil(stoppedAt + 0.6).To(followerStop, 0.8, Track.Smooth);
        }
        double bumpAt = follower.X.Time;
        // On contact the follower recoils 4 and the trailer is shoved 3 further on.
        follower.X.To(followerStop - way * 4.0, 0.2, Track.Smooth);
        trailer.Sync(bumpAt).X.To(trailerX + way * 3.0, 0.15, Track.Smooth);
        trailerX = trailer.X.Value;
        Puff(trailerRear - 20.0, ground - 18.0, bumpAt, isSmoke: false, 0.6);
        Spark(trailerRear, ground - 14.0, bumpAt);
        bool isCar = next?.Kind == RoadVehicleKind.Car;
        double followerFront = follower.Front;
        // A car's door is 88 art units from its left end. A truck's door is DoorFromNose × scale
        // behind its front.
        double doorX = (isCar ? (follower.X.Value + 88.0 * scale) : (followerFront - way * DoorFromNose * scale));
        GagWalker driver = Walker(layer, ground, doorX, facesLeft, bumpAt + 0.6);
        driver.GetOut().WalkTo(followerFront + way * 6.0, WalkSpeed);
        double now = driver.Now;
        driver.Scratch(3.0);
        Say(_director.Line(GagCue.TrailerFound), driver.CenterX, driver.HeadTop, now + 0.1, 2.8, !facesLeft);
        driver.WalkTo(doorX, WalkSpeed).GetIn();
        driver.Commit();
        // The tractor's return is timed from when the driver begins scratching, not from when the
        // driver is back inside.
        double returnAt = now + 2.2;
        double hitchTo = trailerX + hitchGap;
        // It jumps to just off the edge it left by, then approaches at 170 and brakes over the
        // last 80 to hitchTo, restoring the original hitch gap.
        tractor.Sync(returnAt).X.Jump(facesLeft ? ScreenToStage(0.0 - tractor.Length - 10.0, returnAt) : ScreenToStage(W + 10.0, returnAt)).Cruise(hitchTo + way * 80.0, 170.0)
            .Brake(hitchTo, 170.0);
        double rehitchedAt = tractor.X.Time;
        // The hitch keeps its original offset from the rig start, shifted by how far the trailer
        // has moved.
        Spark(hitchX - startX + trailerX - trailerOffset * scale, ground - 38.0 * scale, rehitchedAt);
        trailer.Sync(rehitchedAt).Tilt.To(0.0, 0.25, Track.Smooth);
        Say(_director.Line(GagCue.TrailerOwner), hitchTo + (facesLeft ? DoorFromNose : 185.0) * scale, ground - HeadInCab * scale, rehitchedAt + 0.4, 2.6, !facesLeft);
        // The rig waits for both the 3.1 s after rehitching and for the driver to be back in the
        // follower.
        double departAt = Math.Max(rehitchedAt + 3.1, driver.Now + 0.3);
        tractor.Sync(departAt);
        trailer.Sync(departAt);
        // Exit is computed for the trailer after its 70-unit pull. The tractor cruises to the same
        // exit plus hitchGap, so they leave together, and the follower leaves 0.8 s later.
        double exitX = Exit(trailer.X.Value + way * 70.0, departAt + 140.0 / Math.Abs(speed), speed, trailer.Length);
        tractor.X.Pull(tractor.X.Value + way * 70.0, speed).Cruise(exitX + hitchGap, speed);
        trailer.X.Pull(trailer.X.Value + way * 70.0, speed).Cruise(exitX, speed);
        Gone(tractor);
        Gone(trailer);
        Leave(follower.Sync(departAt + 0.8), followerSpeed);
        trailer.Commit();
        tractor.Commit();
        follower.Commit();
    }

    /// <summary>
    /// Hops the live clicked vehicle (no replica): −7, back, −3, back, 0.48 s in all. A horn bubble
    /// rides above it for 1.6 s.
    /// </summary>
    public void Honk(RoadVehicle clicked)
    {
        Track track = new Track(0.0).To(-7.0, 0.13, Track.Smooth).To(0.0, 0.15, Track.Smooth).To(-3.0, 0.1, Track.Smooth)
            .To(0.0, 0.1, Track.Smooth);
        _stage.Play(clicked.Hop, TranslateTransform.YProperty, track);
        FrameworkElement bubble = RoadCast.Bubble(_director.Line(GagCue.Honk), true);
        double ground = ((!clicked.IsFar) ? NearGround : FarGround);
        double startX = clicked.X + clicked.Length * 0.55;
        // The bubble sits 2 above the vehicle's scaled top, but never higher than BubbleCeiling.
        double top = Math.Max(ground - clicked.ArtHeight * clicked.Scale - bubble.DesiredSize.Height - 2.0, BubbleCeiling);
        TranslateTransform translateTransform = new TranslateTransform();
        bubble.RenderTransform = translateTransform;
        _stage.Place(_stage.Top, bubble, 0.0, top);
        double speed = clicked.Speed + 22.0;
        // The bubble moves at the vehicle's stage speed for 1.6 s, the same length as its fade in
        // (0.12), hold (1.28) and fade out (0.2).
        _stage.Play(translateTransform, TranslateTransform.XProperty, new Track(startX).To(startX + speed * 1.6, 1.6));
        _stage.Play(bubble, UIElement.OpacityProperty, new Track(0.0).To(1.0, 0.12).Hold(1.28)
            .To(0.0, 0.2));
    }

    /// <summary>
    /// Shared opening for FenderBender and TowAway. A trailer rig stops so its centre is at
    /// NearSpot, and a second truck follows 150 behind and rear-ends it. Returns both vehicles, the
    /// striker's resting X after its 6-unit recoil, and the contact time.
    /// </summary>
    private (GagVehicle struck, GagVehicle striker, double strikerX, double collidedAt) Collision()
    {
        // −276.84 is the full rig length at NearScale plus 30, so it starts off the left edge.
        GagVehicle struck = Truck(_stage.Near, facesLeft: false, hasTrailer: true, NearScale, NearGround, -276.84000000000003);
        GagVehicle striker = Truck(_stage.Near, facesLeft: false, _random.Next(3) > 0, NearScale, NearGround, struck.X.Value - struck.Length - 150.0);
        double speed = Speed(NearScale);
        double stopX = StopFor(NearSpot - struck.Length / 2.0, struck.X.Value, speed, 70.0);
        struck.X.Cruise(stopX - 70.0, speed).Brake(stopX, speed);
        // Facing right, the striker's nose at X + Length meets the struck truck's rear at stopX.
        double contactX = stopX - striker.Length;
        striker.X.Cruise(contactX - 60.0, speed);
        // Contact is at least 0.35 s after the struck truck stops and 0.5 s after the striker
        // finishes cruising. The striker covers its last 60 units in whatever time is left.
        double collidedAt = Math.Max(struck.X.Time + 0.35, striker.X.Time + 0.5);
        striker.X.To(contactX, collidedAt - striker.X.Time).To(contactX - 6.0, 0.25, Track.Smooth);
        // The struck truck is pushed 6 forward while the striker recoils 6.
        struck.Sync(collidedAt).X.To(stopX + 6.0, 0.15, Track.Smooth);
        Spark(stopX, 180.0, collidedAt);
        Puff(stopX - 20.0, 176.0, collidedAt + 0.05, isSmoke: false, 0.8);
        return (struck, striker, contactX - 6.0, collidedAt);
    }

    /// <summary>
    /// Pulls away 70 units in the vehicle's Ahead direction, cruises until it is just off screen,
    /// then parks it.
    /// </summary>
    private void Leave(GagVehicle vehicle, double speed)
    {
        double x = vehicle.X.Value + vehicle.Ahead * 70.0;
        vehicle.X.Pull(x, speed);
        vehicle.X.Cruise(Exit(x, vehicle.X.Time, speed, vehicle.Length), speed);
        Gone(vehicle);
    }

    /// <summary>
    /// Jumps X 4000 units in way, or in the vehicle's Ahead if way is null, parking it far off the
    /// stage.
    /// </summary>
    private static void Gone(GagVehicle vehicle, int? way = null)
    {
        Track track = vehicle.X;
        double value = vehicle.X.Value;
        track.Jump(value + (way ?? vehicle.Ahead) * 4000);
    }

    /// <summary>
    /// x is always the vehicle's left end. Heading left, the right end (x + length) must clear the
    /// left edge, so the result converts back by subtracting length.
    /// </summary>
    private double Exit(double x, double at, double speed, double length)
    {
        if (speed <= 0.0)
        {
            return ExitLeft(x + length, at, speed) - length;
        }
        return ExitRight(x, at, speed);
    }

    /// <summary>
    /// Solves x + speed·(t − at) − 22·t = W + 10 for t: the moment the point reaches 10 past the
    /// right edge on screen. It returns that stage position, or x itself if that moment has already
    /// passed.
    /// </summary>
    private double ExitRight(double x, double at, double speed)
    {
        double leaveAt = (W + 10.0 - x + speed * at) / (speed - 22.0);
        return x + speed * Math.Max(0.0, leaveAt - at);
    }

    /// <summary>
    /// Same solve for the right end reaching screen x −10. With speed −64 the divisor is −86.
    /// </summary>
    private static double ExitLeft(double right, double at, double speed)
    {
        double leaveAt = (-10.0 - right + speed * at) / (speed - 22.0);
        return right + speed * Math.Max(0.0, leaveAt - at);
    }

    /// <summary>
    /// Stage x that shows at screenX at time at. For example, screen 0 at 2 s is stage 44.
    /// </summary>
    private static double ScreenToStage(double screenX, double at)
    {
        return screenX + 22.0 * at;
    }

    /// <summary>
    /// Finds a stopping stage x that shows at screenX when the vehicle halts. It assumes the
    /// vehicle starts at x0 at time 0 and that the final extra units take twice their cruise time.
    /// Heading right, stopX − 22·(stopX + extra − x0)/speed = screenX. For example, screenX 400, x0
    /// 0, extra 0 and speed 146 give 470.9, reached after 3.23 s, when screen x is 470.9 − 70.9 =
    /// 400.
    /// </summary>
    private static double StopFor(double screenX, double x0, double speed, double extra)
    {
        double ratio = 22.0 / Math.Abs(speed);
        if (speed <= 0.0)
        {
            return (screenX + ratio * (x0 + extra)) / (1.0 + ratio);
        }
        return (screenX + ratio * (extra - x0)) / (1.0 - ratio);
    }

    private static double Speed(double scale, bool headingLeft = false)
    {
        if (!headingLeft)
        {
            // Stage speeds: near lane 146, far lane 112 heading right, and a fixed −64 heading
            // left.
            return (scale >= NearScale ? 124 : 90) + 22.0;
        }
        return -64.0;
    }

    /// <summary>
    /// Missing colours are picked at random from Bodies and Boxes.
    /// </summary>
    private GagVehicle Truck(Canvas layer, bool facesLeft, bool hasTrailer, double scale, double ground, double x, Color? body = null, Color? box = null)
    {
        TruckArt art = new TruckArt
        {
            FacesLeft = facesLeft,
            HasTrailer = hasTrailer,
            BodyBrush = new SolidColorBrush(body ?? Pick(Bodies)),
            TrailerBrush = new SolidColorBrush(box ?? Pick(Boxes))
        };
        return new GagVehicle(_stage, layer, art, art.ArtLength, art.Height, scale, ground, x, facesLeft);
    }

    private GagVehicle Tractor(Canvas layer, bool facesLeft, double scale, double ground, double x, Color body, Color box)
    {
        return Truck(layer, facesLeft, hasTrailer: false, scale, ground, x, body, box);
    }

    /// <summary>
    /// The chosen box colour goes out through box, so a matching tractor can be built.
    /// </summary>
    private GagVehicle Trailer(Canvas layer, bool facesLeft, double scale, double ground, double x, out Color box, Color? color = null)
    {
        box = color ?? Pick(Boxes);
        TruckArt truckArt = new TruckArt
        {
            FacesLeft = facesLeft,
            IsTrailerOnly = true,
            TrailerBrush = new SolidColorBrush(box)
        };
        return new GagVehicle(_stage, layer, truckArt, truckArt.ArtLength, truckArt.Height, scale, ground, x, facesLeft);
    }

    /// <summary>
    /// Cars are 150 × 62 art units on the near ground line, facing right.
    /// </summary>
    private GagVehicle Car(Canvas layer, Canvas art, double scale, double x)
    {
        return new GagVehicle(_stage, layer, art, 150.0, 62.0, scale, NearGround, x, facesLeft: false);
    }

    /// <summary>
    /// Rebuilds a stand-alone copy of a live road vehicle at its current X, scale and colours, so a
    /// gag can script it freely.
    /// </summary>
    private GagVehicle Replica(RoadVehicle vehicle, Canvas layer)
    {
        double ground = (vehicle.IsFar ? FarGround : NearGround);
        if (vehicle.Kind == RoadVehicleKind.Car)
        {
            return Car(layer, CarArt.Civilian(new SolidColorBrush(vehicle.Body)), vehicle.Scale, vehicle.X);
        }
        return Truck(layer, vehicle.IsFar, vehicle.Kind == RoadVehicleKind.Rig, vehicle.Scale, ground, vehicle.X, vehicle.Body, vehicle.Trailer);
    }

    /// <summary>
    /// A left-facing truck with tow gear mirrored about the truck's centre, parked at −800 until
    /// TowAway places it.
    /// </summary>
    private GagVehicle TowTruck(out Shape beacon)
    {
        TruckArt truckArt = new TruckArt
        {
            HasTrailer = false,
            FacesLeft = true,
            BodyBrush = new SolidColorBrush(Rgb(255, 178, 63))
        };
        Canvas rig = new Canvas
        {
            Width = truckArt.ArtLength,
            Height = truckArt.Height
        };
        rig.Children.Add(truckArt);
        Canvas gear = RoadCast.TowGear(out beacon);
        gear.RenderTransform = new ScaleTransform(-1.0, 1.0, truckArt.ArtLength / 2.0, 0.0);
        rig.Children.Add(gear);
        return new GagVehicle(_stage, _stage.Near, rig, truckArt.ArtLength, truckArt.Height, NearScale, NearGround, -800.0, facesLeft: true);
    }

    private GagWalker Walker(Canvas layer, double ground, double x, bool facesLeft, double appearAt)
    {
        return new GagWalker(_stage, layer, Pick(Shirts), Pick(Caps), FigureScale, ground, x, facesLeft, appearAt);
    }

    /// <summary>
    /// Builds the bubble once to measure it. If its side is wrong, it rebuilds it with the other
    /// orientation.
    /// </summary>
    private void Say(string text, double x, double headTop, double at, double seconds, bool preferRight = false)
    {
        FrameworkElement measured = RoadCast.Bubble(text, true);
        double width = measured.DesiredSize.Width;
        double height = measured.DesiredSize.Height;
        double screenX = GagStage.ScreenX(x, at);
        // With preferRight, the bubble goes right if it fits 8 inside the right edge at that
        // moment. Otherwise it goes right only if the left side would run past 0. For example,
        // with W 1000 and width 180, screen x 800 goes right but 850 goes left.
        bool onRight = (preferRight ? (screenX + width + 8.0 < W) : (screenX - width - 8.0 < 0.0));
        FrameworkElement bubble = (onRight ? measured : RoadCast.Bubble(text, false));
        double top = headTop - height - 2.0;
        double nudge = 0.0;
        // When the ceiling clamps the bubble, it shifts 10 further aside so it does not cover the
        // head it can no longer sit above.
        if (top < BubbleCeiling)
        {
            nudge = 10.0;
        }
        top = Math.Max(top, BubbleCeiling);
        double left = (onRight ? (x - 6.0 + nudge) : (x - width + 6.0 - nudge));
        ScaleTransform scaleTransform = new ScaleTransform(0.85, 0.85);
        bubble.RenderTransform = scaleTransform;
        // The pop from 0.85 to 1 grows from the bottom corner nearest the speaker.
        bubble.RenderTransformOrigin = new Point(onRight ? 0.0 : 1.0, 1.0);
        bubble.Opacity = 0.0;
        _stage.Place(_stage.Top, bubble, left, top);
        _stage.Play(bubble, UIElement.OpacityProperty, new Track(0.0).HoldUntil(at).To(1.0, 0.15)
            .Hold(seconds)
            .To(0.0, 0.2));
        Track track = new Track(0.85).HoldUntil(at).To(1.0, 0.18, Motion.Out);
        _stage.Play(scaleTransform, ScaleTransform.ScaleXProperty, track);
        _stage.Play(scaleTransform, ScaleTransform.ScaleYProperty, track);
    }

    /// <summary>
    /// The puff is centred on x with its bottom at y. It grows from 0.4·size to 1.5·size and rises
    /// 10 units over 0.9 s, flashing to 0.95 opacity in 0.06 s and fading over the remaining 0.84.
    /// </summary>
    private void Puff(double x, double y, double at, bool isSmoke, double size)
    {
        Canvas art = RoadCast.Puff(isSmoke);
        ScaleTransform scaleTransform = new ScaleTransform(0.4 * size, 0.4 * size);
        TranslateTransform translateTransform = new TranslateTransform();
        art.RenderTransform = new TransformGroup
        {
            Children = new TransformCollection
            {
                scaleTransform,
                translateTransform
            }
        };
        art.Opacity = 0.0;
        _stage.Place(_stage.Top, art, x - art.Width / 2.0, y - art.Height);
        Track track = new Track(0.4 * size).HoldUntil(at).To(1.5 * size, 0.9, Motion.Out);
        _stage.Play(scaleTransform, ScaleTransform.ScaleXProperty, track);
        _stage.Play(scaleTransform, ScaleTransform.ScaleYProperty, track);
        _stage.Play(translateTransform, TranslateTransform.YProperty, new Track(0.0).HoldUntil(at).To(-10.0, 0.9, Motion.Out));
        _stage.Play(art, UIElement.OpacityProperty, new Track(0.0).HoldUntil(at).To(0.95, 0.06)
            .To(0.0, 0.84));
    }

    /// <summary>
    /// A spark centred on (x, y) overshoots from 0.3 to 1.2 scale and settles at 0.9. It is visible
    /// for 0.34 s.
    /// </summary>
    private void Spark(double x, double y, double at)
    {
        Canvas canvas = RoadCast.Spark();
        ScaleTransform scaleTransform = new ScaleTransform(0.3, 0.3);
        canvas.RenderTransform = scaleTransform;
        canvas.Opacity = 0.0;
        _stage.Place(_stage.Top, canvas, x - canvas.Width / 2.0, y - canvas.Height / 2.0);
        Track track = new Track(0.3).HoldUntil(at).To(1.2, 0.12, Motion.Out)
            .To(0.9, 0.2);
        _stage.Play(scaleTransform, ScaleTransform.ScaleXProperty, track);
        _stage.Play(scaleTransform, ScaleTransform.ScaleYProperty, track);
        _stage.Play(canvas, UIElement.OpacityProperty, new Track(0.0).HoldUntil(at).To(1.0, 0.04)
            .Hold(0.1)
            .To(0.0, 0.2));
    }

    /// <summary>
    /// Blinks the lamp in 0.32 s cycles (full, then 0.15 halfway), starting at from and repeating
    /// until until, at least one cycle. For example, 2.2 to 10 gives about 24 cycles. HoldEnd keeps
    /// the last frame, and the frame rate is capped at 24.
    /// </summary>
    private void Flash(Shape lamp, double from, double until)
    {
        DoubleAnimationUsingKeyFrames doubleAnimationUsingKeyFrames = new DoubleAnimationUsingKeyFrames
        {
            Duration = TimeSpan.FromSeconds(0.32),
            RepeatBehavior = new RepeatBehavior(TimeSpan.FromSeconds(Math.Max(0.32, until - from))),
            BeginTime = TimeSpan.FromSeconds(from),
            FillBehavior = FillBehavior.HoldEnd
        };
        doubleAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteDoubleKeyFrame(1.0, KeyTime.FromPercent(0.0)));
        doubleAnimationUsingKeyFrames.KeyFrames.Add(new DiscreteDoubleKeyFrame(0.15, KeyTime.FromPercent(0.5)));
        Timeline.SetDesiredFrameRate(doubleAnimationUsingKeyFrames, 24);
        _stage.Play(lamp, UIElement.OpacityProperty, doubleAnimationUsingKeyFrames);
    }

    /// <summary>
    /// Uniform choice, so a duplicate colour in an array doubles its odds.
    /// </summary>
    private Color Pick(Color[] colors)
    {
        return colors[_random.Next(colors.Length)];
    }

    private static Color Rgb(byte red, byte green, byte blue)
    {
        return Color.FromRgb(red, green, blue);
    }
}
