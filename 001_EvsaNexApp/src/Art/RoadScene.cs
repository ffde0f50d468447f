using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using EvsaNex.Core.Art;

namespace EvsaNex.App.Art;

/// <summary>
/// The night road behind the menu: a starry sky over the whole window and, under the header, a
/// strip of road scrolling left — hills, spruce and lamp posts at their own depths — with trucks
/// and cars in two lanes, the near one heading right, the far one heading left. Now and then
/// <see cref="RoadGagDirector"/> stages a skit on it (<see cref="RoadGagShow"/>); a click on a
/// vehicle honks it.
/// </summary>
public sealed class RoadScene : Canvas
{
    /// <summary>
    /// Strip coordinates: the trees stand on the horizon line, the lamp posts on LampBase, the far
    /// lane on 166 and the near lane on 192, the road between RoadTop and RoadBottom.
    /// </summary>
    private const double StripHeight = 230;
    private const double Horizon = 150;
    private const double RoadTop = 156;
    private const double RoadBottom = 208;
    private const double LaneLine = 179;
    private const double LampSpacing = 360;
    private const double LampHeight = 70;

    /// <summary>Tiles of the hills and the tree row, repeated across the width as they scroll.</summary>
    private const double RidgeTile = 1100;
    private const double SpruceTile = 700;

    /// <summary>Screen speeds, in units per second: far things scroll slower than the road.</summary>
    private const double RidgeSpeed = 4;
    private const double SpruceSpeed = 12;

    /// <summary>Screen speeds of the traffic; the road itself scrolls at GagStage.Drift.</summary>
    private const double NearSpeed = 124;
    private const double FarSpeed = -86;

    /// <summary>How far off screen a vehicle leaves and waits to come in.</summary>
    private const double OffScreen = 20;

    private static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(15);

    private static readonly Color[] Bodies =
    [
        Color.FromRgb(255, 178, 63), Color.FromRgb(255, 75, 58), Color.FromRgb(244, 237, 224),
        Color.FromRgb(47, 74, 125), Color.FromRgb(127, 147, 184),
    ];

    private static readonly Color[] Boxes =
    [
        Color.FromRgb(233, 225, 210), Color.FromRgb(58, 69, 92), Color.FromRgb(36, 56, 94),
        Color.FromRgb(255, 178, 63),
    ];

    private readonly Canvas _sky = new() { IsHitTestVisible = false };
    private readonly Canvas _strip = new() { Height = StripHeight };
    private readonly Path _ridge = new() { Fill = Solid(16, 27, 48), IsHitTestVisible = false };
    private readonly Path _spruce = new() { Fill = Solid(10, 18, 34), IsHitTestVisible = false };
    private readonly TranslateTransform _ridgeShift = new();
    private readonly TranslateTransform _spruceShift = new();
    private readonly Line _laneLine;
    private readonly Canvas _lamps = new() { IsHitTestVisible = false };
    private readonly Canvas _farTraffic = new();
    private readonly Canvas _nearTraffic = new();
    private readonly Canvas _stageFar = new() { IsHitTestVisible = false };
    private readonly Canvas _stageNear = new() { IsHitTestVisible = false };
    private readonly Canvas _stageTop = new() { IsHitTestVisible = false };
    private readonly List<LampPost> _lampPosts = [];
    private readonly List<RoadVehicle> _traffic = [];
    private readonly HashSet<RoadVehicle> _hidden = [];
    private readonly RoadGagDirector _director = new();
    private readonly Random _random = new();
    private readonly DispatcherTimer _gagTimer = new();
    private readonly bool _isHalloween = ThemeSeason.Instance.IsHalloween;
    private GagStage? _stage;
    private RoadGag? _pendingCapture;
    private bool _motion;
    private bool _paused;
    private bool _attached;
    private bool _holdEntries;
    private TimeSpan? _lastFrame;

    /// <summary>Seconds the road has scrolled, which places the hills, the trees and the lane marks.</summary>
    private double _travelled;

    public RoadScene()
    {
        ClipToBounds = true;
        Background = new LinearGradientBrush(Color.FromRgb(6, 11, 22), Color.FromRgb(20, 35, 61), 90);
        _ridge.RenderTransform = _ridgeShift;
        _spruce.RenderTransform = _spruceShift;
        _laneLine = new Line
        {
            Y1 = LaneLine,
            Y2 = LaneLine,
            Stroke = Solid(74, 85, 112),
            StrokeThickness = 1.5,
            StrokeDashArray = [8, 10],
            IsHitTestVisible = false,
        };

        Children.Add(_sky);
        Children.Add(_strip);
        _strip.Children.Add(_ridge);
        _strip.Children.Add(_spruce);
        Put(_strip, new Rectangle { Width = 1, Height = RoadTop - Horizon, Fill = Solid(13, 22, 40) }, 0, Horizon);
        Put(_strip, new Rectangle { Width = 1, Height = RoadBottom - RoadTop, Fill = Solid(26, 34, 53) }, 0, RoadTop);
        // The ground under the road runs on to the bottom of any window; the scene clips it.
        Put(_strip, new Rectangle { Width = 1, Height = 4000, Fill = Solid(13, 22, 40) }, 0, RoadBottom);
        Put(_strip, new Rectangle { Width = 1, Height = 1, Fill = Solid(42, 54, 82) }, 0, RoadTop + 1);
        Put(_strip, new Rectangle { Width = 1, Height = 1, Fill = Solid(42, 54, 82) }, 0, RoadBottom - 2);
        _strip.Children.Add(_laneLine);
        _strip.Children.Add(_lamps);
        _strip.Children.Add(_farTraffic);
        _strip.Children.Add(_stageFar);
        _strip.Children.Add(_nearTraffic);
        _strip.Children.Add(_stageNear);
        _strip.Children.Add(_stageTop);

        _gagTimer.Tick += OnGagTimer;
        SizeChanged += (_, _) => Layout();
        Loaded += (_, _) =>
        {
            if (_motion)
            {
                Attach();
            }
        };
        Unloaded += (_, _) => Detach();
    }

    /// <summary>
    /// Sets the road going, or with <paramref name="motion"/> false stops it where it is: its
    /// frame handler is detached, no skit is scheduled and a playing one is taken off.
    /// </summary>
    public void Start(bool motion)
    {
        _motion = motion;
        if (!motion)
        {
            Detach();
            _gagTimer.Stop();
            EndGag();
            return;
        }

        Attach();
        if (_stage is null && !_gagTimer.IsEnabled)
        {
            Arm(_director.NextDelay());
        }
    }

    /// <summary>Holds the road and a playing skit still, as they are.</summary>
    public void Pause()
    {
        if (_paused)
        {
            return;
        }

        _paused = true;
        _stage?.Pause();
    }

    public void Resume()
    {
        if (!_paused)
        {
            return;
        }

        _paused = false;
        _lastFrame = null;
        _stage?.Resume();
    }

    /// <summary>Keeps the road strip below the header, whose bottom is at the given height.</summary>
    public void ClearHeader(double headerBottom) => SetTop(_strip, Math.Max(0, headerBottom));

    /// <summary>
    /// Plays the named skit now, for a capture, on a vehicle of the road where the skit needs one.
    /// Asked before the road is laid out, it plays once it is.
    /// </summary>
    public void PlayGagForCapture(RoadGag gag)
    {
        if (ActualWidth <= 0 || _traffic.Count == 0)
        {
            _pendingCapture = gag;
            return;
        }

        _pendingCapture = null;
        EndGag();
        Play(gag, null);
    }

    /// <summary>
    /// Rocks the lamp post nearest the screen x, as if struck by a vehicle facing left when
    /// <paramref name="facesLeft"/> is true, right otherwise.
    /// </summary>
    public void WobbleLamp(double screenX, bool facesLeft)
    {
        if (_lampPosts.Count == 0)
        {
            return;
        }

        var lamp = _lampPosts.MinBy(post => Math.Abs(post.X - screenX))!;
        var way = facesLeft ? -1 : 1;
        var wobble = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromSeconds(1.1) };
        foreach (var (seconds, angle) in new[] { (0.12, 8.0), (0.35, -5.0), (0.6, 3.0), (0.85, -1.5), (1.1, 0.0) })
        {
            wobble.KeyFrames.Add(new EasingDoubleKeyFrame(way * angle, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(seconds)), Track.Smooth));
        }

        lamp.Wobble.BeginAnimation(RotateTransform.AngleProperty, wobble);
    }

    private void Layout()
    {
        var width = ActualWidth;
        var height = ActualHeight;
        if (width <= 0 || height <= 0)
        {
            return;
        }

        _strip.Width = width;
        foreach (var band in _strip.Children.OfType<Rectangle>())
        {
            band.Width = width;
        }

        _laneLine.X2 = width;
        _ridge.Data = Scenery.BuildRidge(RidgeTile, (int)Math.Ceiling(width / RidgeTile) + 1, Horizon, 34, 14, 7, 12);
        _spruce.Data = Scenery.BuildSpruceRow(SpruceTile, (int)Math.Ceiling(width / SpruceTile) + 1, Horizon - 4, 30, 14, 54, 11);
        LayOutSky(width, height);
        LayOutLamps(width);
        if (_traffic.Count == 0)
        {
            Populate(width);
        }

        if (_pendingCapture is { } gag)
        {
            PlayGagForCapture(gag);
        }
    }

    private void LayOutSky(double width, double height)
    {
        _sky.Children.Clear();
        var star = Solid(244, 237, 224);
        foreach (var (center, radius, opacity) in Scenery.Scatter((int)(width * height / 9000), width, height, 3))
        {
            Put(_sky, new Ellipse { Width = radius * 2, Height = radius * 2, Fill = star, Opacity = opacity },
                center.X - radius, center.Y - radius);
        }

        if (_isHalloween)
        {
            _sky.Children.Add(HalloweenArt.Place(HalloweenArt.Moon(), 150, width * 0.78, 10));
        }
    }

    private void LayOutLamps(double width)
    {
        _lamps.Children.Clear();
        _lampPosts.Clear();
        var count = (int)Math.Ceiling(width / LampSpacing) + 2;
        var first = LampSpacing / 2 - (_travelled * GagStage.Drift % LampSpacing);
        for (var index = 0; index < count; index++)
        {
            var lamp = LampPost.Build(index % 2 == 0 && _isHalloween);
            lamp.X = first + index * LampSpacing;
            lamp.Move();
            _lamps.Children.Add(lamp.Element);
            _lampPosts.Add(lamp);
        }
    }

    /// <summary>Fills both lanes: some vehicles on screen, the rest queued off screen behind them.</summary>
    private void Populate(double width)
    {
        var perLane = Math.Max(3, (int)(width / 350));
        var cursor = width - _random.NextDouble() * 200;
        for (var index = 0; index < perLane; index++)
        {
            var vehicle = CreateVehicle(isFar: false, x: 0);
            MoveTo(vehicle, cursor - vehicle.Length);
            cursor = vehicle.X - Gap();
        }

        cursor = _random.NextDouble() * 200;
        for (var index = 0; index < perLane; index++)
        {
            var vehicle = CreateVehicle(isFar: true, x: cursor);
            cursor = vehicle.X + vehicle.Length + Gap();
        }
    }

    private RoadVehicle CreateVehicle(bool isFar, double x)
    {
        // Cars only drive the near lane, as the skits draw them: facing right on the near ground.
        var kind = isFar
            ? _random.Next(3) == 0 ? RoadVehicleKind.Tractor : RoadVehicleKind.Rig
            : _random.Next(4) switch { 0 => RoadVehicleKind.Car, 1 => RoadVehicleKind.Tractor, _ => RoadVehicleKind.Rig };
        var scale = isFar ? RoadGagShow.FarScale : RoadGagShow.NearScale;
        var ground = isFar ? RoadGagShow.FarGround : RoadGagShow.NearGround;
        var body = Pick(Bodies);
        var box = Pick(Boxes);
        FrameworkElement art;
        double length, height;
        if (kind == RoadVehicleKind.Car)
        {
            art = CarArt.Civilian(new SolidColorBrush(body));
            length = CarArt.Length;
            height = CarArt.Height;
        }
        else
        {
            var truck = new TruckArt
            {
                FacesLeft = isFar,
                HasTrailer = kind == RoadVehicleKind.Rig,
                BodyBrush = new SolidColorBrush(body),
                TrailerBrush = new SolidColorBrush(box),
            };
            art = truck;
            length = truck.ArtLength;
            height = truck.Height;
        }

        var hop = new TranslateTransform();
        var position = new TranslateTransform();
        var holder = new Canvas
        {
            Width = length,
            Height = height,
            Background = Brushes.Transparent,
            Cursor = Cursors.Hand,
            RenderTransform = new TransformGroup { Children = { new ScaleTransform(scale, scale), hop, position } },
        };
        holder.Children.Add(art);
        var vehicle = new RoadVehicle(holder, position, hop, kind, isFar, scale, isFar ? FarSpeed : NearSpeed,
            body, box, x, length, height, x);
        holder.MouseLeftButtonDown += (_, pressed) =>
        {
            pressed.Handled = true;
            OnClicked(vehicle);
        };
        Put(isFar ? _farTraffic : _nearTraffic, holder, x, ground - height * scale);
        _traffic.Add(vehicle);
        return vehicle;
    }

    private void Attach()
    {
        if (_attached || !IsLoaded)
        {
            return;
        }

        _attached = true;
        _lastFrame = null;
        CompositionTarget.Rendering += OnRendering;
    }

    private void Detach()
    {
        if (!_attached)
        {
            return;
        }

        _attached = false;
        CompositionTarget.Rendering -= OnRendering;
    }

    private void OnRendering(object? sender, EventArgs e)
    {
        // Rendering can be raised more than once for one frame; only a new frame moves the road.
        var now = ((RenderingEventArgs)e).RenderingTime;
        if (now == _lastFrame)
        {
            return;
        }

        var seconds = _lastFrame is { } last ? (now - last).TotalSeconds : 0;
        _lastFrame = now;
        if (!_paused && seconds > 0 && ActualWidth > 0)
        {
            Advance(seconds);
        }
    }

    private void Advance(double seconds)
    {
        _travelled += seconds;
        _ridgeShift.X = -(_travelled * RidgeSpeed % RidgeTile);
        _spruceShift.X = -(_travelled * SpruceSpeed % SpruceTile);
        _laneLine.StrokeDashOffset = _travelled * GagStage.Drift / _laneLine.StrokeThickness;

        // A lamp post that leaves on the left comes back at the right, behind the last one.
        foreach (var lamp in _lampPosts)
        {
            lamp.X -= GagStage.Drift * seconds;
            if (lamp.X < -LampSpacing / 2)
            {
                lamp.X += _lampPosts.Count * LampSpacing;
            }

            lamp.Move();
        }

        foreach (var vehicle in _traffic)
        {
            // While a skit holds the road, vehicles waiting off screen stay there.
            if (_hidden.Contains(vehicle) || (_holdEntries && !HasEntered(vehicle)))
            {
                continue;
            }

            vehicle.Position.X += vehicle.Speed * seconds;
            if (HasLeft(vehicle))
            {
                Requeue(vehicle);
            }
        }
    }

    private bool HasEntered(RoadVehicle vehicle) =>
        vehicle.Speed > 0 ? vehicle.X + vehicle.Length > 0 : vehicle.X < ActualWidth;

    private bool HasLeft(RoadVehicle vehicle) =>
        vehicle.Speed > 0 ? vehicle.X > ActualWidth + OffScreen : vehicle.X + vehicle.Length < -OffScreen;

    private bool IsOnScreen(RoadVehicle vehicle) => vehicle.X >= 0 && vehicle.X + vehicle.Length <= ActualWidth;

    /// <summary>Puts the vehicle off screen at the back of its lane, behind the last one waiting there.</summary>
    private void Requeue(RoadVehicle vehicle)
    {
        var mates = _traffic.Where(other => other != vehicle && other.IsFar == vehicle.IsFar && !_hidden.Contains(other)).ToList();
        if (vehicle.Speed > 0)
        {
            var last = mates.Count == 0 ? double.PositiveInfinity : mates.Min(other => other.X);
            MoveTo(vehicle, Math.Min(-vehicle.Length - OffScreen, last - vehicle.Length - Gap()));
        }
        else
        {
            var last = mates.Count == 0 ? double.NegativeInfinity : mates.Max(other => other.X + other.Length);
            MoveTo(vehicle, Math.Max(ActualWidth + OffScreen, last + Gap()));
        }
    }

    private static void MoveTo(RoadVehicle vehicle, double x) => vehicle.Position.X = x - vehicle.Offset;

    private double Gap() => 160 + _random.NextDouble() * 360;

    private void OnClicked(RoadVehicle vehicle)
    {
        if (_motion && !_paused && !_hidden.Contains(vehicle))
        {
            Play(RoadGag.Honk, vehicle);
        }
    }

    private void OnGagTimer(object? sender, EventArgs e)
    {
        _gagTimer.Stop();
        if (_motion && !_paused && IsVisible && Play(_director.PickScene(), null))
        {
            return;
        }

        Arm(RetryDelay);
    }

    private void Arm(TimeSpan delay)
    {
        _gagTimer.Interval = delay;
        _gagTimer.Start();
    }

    /// <summary>
    /// Stages the skit if the road is free. The skits of the road's own vehicles take the one they
    /// are given, or pick one that suits them.
    /// </summary>
    private bool Play(RoadGag gag, RoadVehicle? clicked)
    {
        if (ActualWidth <= 0 || _stage is not null)
        {
            return false;
        }

        clicked ??= gag switch
        {
            RoadGag.Honk => Choose(_ => true),
            RoadGag.LampPost => Choose(vehicle => LampAhead(vehicle) is not null),
            RoadGag.LostTrailer => Choose(vehicle => vehicle.Kind == RoadVehicleKind.Rig),
            _ => null,
        };
        if (gag is RoadGag.Honk or RoadGag.LampPost or RoadGag.LostTrailer && clicked is null)
        {
            return false;
        }

        if (!_director.TryBegin(gag))
        {
            return false;
        }

        _gagTimer.Stop();
        var stage = new GagStage(_stageFar, _stageNear, _stageTop, ActualWidth);
        _stage = stage;
        var show = new RoadGagShow(stage, this, _director, _random);
        switch (gag)
        {
            case RoadGag.FenderBender:
                _holdEntries = true;
                show.FenderBender();
                break;
            case RoadGag.TowAway:
                _holdEntries = true;
                show.TowAway();
                break;
            case RoadGag.MooseCrossing:
                _holdEntries = true;
                show.MooseCrossing();
                break;
            case RoadGag.Jackknife:
                _holdEntries = true;
                show.Jackknife();
                break;
            case RoadGag.SpeedTrap:
                _holdEntries = true;
                show.SpeedTrap();
                break;
            case RoadGag.LampPost:
                _holdEntries = true;
                Hide(clicked!);
                show.LampPost(clicked!, LampAhead(clicked!)!.Value);
                break;
            case RoadGag.LostTrailer:
                _holdEntries = true;
                var next = Behind(clicked!);
                Hide(clicked!);
                if (next is not null)
                {
                    Hide(next);
                }

                // The rest of the lane behind steps aside, or it would drive through the skit.
                foreach (var other in _traffic.Where(other => other.IsFar == clicked!.IsFar && IsBehind(other, next ?? clicked!)).ToList())
                {
                    Hide(other);
                }

                show.LostTrailer(clicked!, next);
                break;
            default:
                show.Honk(clicked!);
                break;
        }

        stage.Finished += () => Dispatcher.BeginInvoke(() =>
        {
            if (ReferenceEquals(_stage, stage))
            {
                EndGag();
            }
        });
        if (_paused)
        {
            stage.Pause();
        }

        return true;
    }

    /// <summary>Takes the skit off the road and gives the road back to its traffic.</summary>
    private void EndGag()
    {
        if (_stage is null)
        {
            return;
        }

        _stage.Clear();
        _stage = null;
        _director.End();
        _holdEntries = false;
        var back = _hidden.ToList();
        _hidden.Clear();
        foreach (var vehicle in back)
        {
            Requeue(vehicle);
            vehicle.Element.Visibility = Visibility.Visible;
        }

        if (_motion)
        {
            Arm(_director.NextDelay());
        }
    }

    private void Hide(RoadVehicle vehicle)
    {
        _hidden.Add(vehicle);
        vehicle.Element.Visibility = Visibility.Hidden;
    }

    /// <summary>A vehicle of the road for a skit, on screen whole, the near lane first.</summary>
    private RoadVehicle? Choose(Func<RoadVehicle, bool> suits) =>
        _traffic.Where(vehicle => !_hidden.Contains(vehicle) && IsOnScreen(vehicle) && suits(vehicle))
            .OrderBy(vehicle => vehicle.IsFar)
            .FirstOrDefault();

    /// <summary>The x of the next lamp post ahead of the vehicle with room to stop, if one is on screen.</summary>
    private double? LampAhead(RoadVehicle vehicle)
    {
        var posts = _lampPosts.Select(post => post.X).Where(x => x >= 0 && x <= ActualWidth);
        return vehicle.Speed > 0
            ? posts.Where(x => x > vehicle.X + vehicle.Length + 40).Select(x => (double?)x).Min()
            : posts.Where(x => x < vehicle.X - 40).Select(x => (double?)x).Max();
    }

    /// <summary>The vehicle right behind this one in its lane, if any.</summary>
    private RoadVehicle? Behind(RoadVehicle vehicle) =>
        _traffic.Where(other => other.IsFar == vehicle.IsFar && !_hidden.Contains(other) && IsBehind(other, vehicle))
            .OrderBy(other => Math.Abs(other.X - vehicle.X))
            .FirstOrDefault();

    private static bool IsBehind(RoadVehicle other, RoadVehicle vehicle) =>
        other != vehicle && (vehicle.Speed > 0 ? other.X < vehicle.X : other.X > vehicle.X);

    private Color Pick(Color[] colors) => colors[_random.Next(colors.Length)];

    private static SolidColorBrush Solid(byte red, byte green, byte blue) => new(Color.FromRgb(red, green, blue));

    private static void Put(Canvas canvas, UIElement element, double x, double y)
    {
        SetLeft(element, x);
        SetTop(element, y);
        canvas.Children.Add(element);
    }

    /// <summary>One lamp post: its pole stands on LampBase at <see cref="X"/> and rocks about its foot.</summary>
    private sealed class LampPost
    {
        private const double Width = 40;

        private LampPost(Canvas element, RotateTransform wobble)
        {
            Element = element;
            Wobble = wobble;
        }

        public Canvas Element { get; }

        public RotateTransform Wobble { get; }

        /// <summary>The screen x of the pole.</summary>
        public double X { get; set; }

        public static LampPost Build(bool withPumpkin)
        {
            var wobble = new RotateTransform(0, 2, LampHeight);
            var element = new Canvas { Width = Width, Height = LampHeight, RenderTransform = wobble };
            Put(element, new Ellipse
            {
                Width = 64,
                Height = 44,
                Fill = new RadialGradientBrush(Color.FromArgb(70, 255, 178, 63), Color.FromArgb(0, 255, 178, 63)),
            }, -12, 2);
            Put(element, new Rectangle { Width = 4, Height = LampHeight, Fill = Solid(42, 54, 82) }, 0, 0);
            Put(element, new Rectangle { Width = 20, Height = 3, Fill = Solid(42, 54, 82) }, 0, 0);
            Put(element, new Rectangle { Width = 12, Height = 4, Fill = Solid(255, 178, 63) }, 14, 2);
            if (withPumpkin)
            {
                element.Children.Add(HalloweenArt.Place(HalloweenArt.Pumpkin(), 16, 6, LampHeight - 14));
            }

            return new LampPost(element, wobble);
        }

        public void Move()
        {
            SetLeft(Element, X - 2);
            SetTop(Element, RoadGagShow.LampBase - LampHeight);
        }
    }
}
