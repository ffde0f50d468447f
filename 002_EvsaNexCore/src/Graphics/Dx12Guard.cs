using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// Watches a departure under DirectX 12: the departure is noted, and the game's log, which the
/// game writes beside config.cfg, later tells whether DirectX 12 held. Nothing is changed in the
/// game: a failure only leaves a <see cref="RendererRollback"/> for the player to answer.
/// </summary>
public sealed class Dx12Guard(IProcessProbe processes, TimeProvider time)
{
    /// <summary>
    /// The settings for a departure with <paramref name="configPath"/>: watched when it asks for
    /// DirectX 12, not watched otherwise. The same instance when that changes nothing.
    /// </summary>
    public GraphicsSettings Departure(GraphicsSettings settings, string configPath)
    {
        if (RendererService.Current(configPath) == Renderer.DirectX12)
            return settings with { Dx12Watch = new Dx12Watch(time.GetUtcNow(), configPath) };

        return settings.Dx12Watch is null ? settings : settings with { Dx12Watch = null };
    }

    /// <summary>
    /// Reads the log of the watched departure. Until the game has run and closed, or has logged
    /// what decides, the verdict is <see cref="Dx12WatchOutcome.Waiting"/> and the settings are
    /// the same; any other verdict ends the watch.
    /// </summary>
    public Dx12GuardResult Check(GraphicsSettings settings)
    {
        if (settings.Dx12Watch is not { } watch)
            return new Dx12GuardResult(settings, null);

        var running = processes.IsRunningQuick("amtrucks");
        var snapshot = GameLogFile.Read(Path.GetDirectoryName(watch.ConfigPath));
        // A log older than the departure is the one of an earlier run.
        if (snapshot is null || snapshot.WrittenAt < watch.Since)
        {
            return running
                ? new Dx12GuardResult(settings, new Dx12WatchVerdict(Dx12WatchOutcome.Waiting))
                : Ended(settings, new Dx12WatchVerdict(Dx12WatchOutcome.Expired));
        }

        var reading = GameLogReading.Read(snapshot.Text);
        if (reading.LaunchOptionDevice is { } device && RendererCvar.Parse(device) != Renderer.DirectX12)
        {
            return Ended(
                settings with { LaunchOptionDevice = device },
                new Dx12WatchVerdict(Dx12WatchOutcome.LaunchOptionOverride, Detail: device, RunTime: reading.RunTime));
        }

        if (reading.Dx12Started && RendererCvar.Parse(reading.SelectedDevice) == Renderer.DirectX12)
        {
            return Ended(
                settings with { Dx12LastStartedAt = watch.Since, Rollback = null, LaunchOptionDevice = null },
                new Dx12WatchVerdict(Dx12WatchOutcome.Started, RunTime: reading.RunTime));
        }

        if (reading.FailureLine is { } failure)
            return Failed(settings, Dx12FailureReason.RendererError, failure, reading.RunTime);

        // Neither deciding line yet, while the game is still up.
        if (running)
            return new Dx12GuardResult(settings, new Dx12WatchVerdict(Dx12WatchOutcome.Waiting));

        var fellBack = RendererCvar.Parse(reading.SelectedDevice) != Renderer.DirectX12;
        if (!reading.ClosedCleanly && !(fellBack && reading.SelectedDevice is not null))
            return Failed(settings, Dx12FailureReason.EarlyExit, null, reading.RunTime);

        // DirectX 12 chosen and a normal close, without the line that says it ran: the log cannot
        // tell. Nor is there anything to propose when the player turned DirectX 12 off himself
        // since the departure.
        if (!fellBack || RendererService.Current(watch.ConfigPath) != Renderer.DirectX12)
            return Ended(settings, new Dx12WatchVerdict(Dx12WatchOutcome.Expired, RunTime: reading.RunTime));

        var fallback = Messages.RendererName(RendererCvar.Parse(reading.SelectedDevice));
        return Failed(settings, Dx12FailureReason.NotUsed, fallback, reading.RunTime);
    }

    private static Dx12GuardResult Failed(GraphicsSettings settings, Dx12FailureReason reason, string? detail, TimeSpan? runTime)
        => Ended(
            settings with { Rollback = new RendererRollback(reason, detail, runTime?.TotalSeconds), LaunchOptionDevice = null },
            new Dx12WatchVerdict(Dx12WatchOutcome.Failed, reason, detail, runTime));

    private static Dx12GuardResult Ended(GraphicsSettings settings, Dx12WatchVerdict verdict)
        => new(settings with { Dx12Watch = null }, verdict);
}
