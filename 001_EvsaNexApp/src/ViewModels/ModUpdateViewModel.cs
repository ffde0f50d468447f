using System.Windows.Input;
using System.Windows.Threading;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// The update offered when the community manifest names mods this machine does not have, or has in an older
/// version: one action for all of them, a bar, a line per step, and a verdict. A failure stops the sequence;
/// what was installed before it stays, and a retry goes on from what is left.
/// </summary>
public sealed class ModUpdateViewModel : ObservableObject
{
    /// <summary>
    /// A finished install stays on screen this long before the panel folds back to Hidden.
    /// </summary>
    private static readonly TimeSpan DoneShownFor = TimeSpan.FromSeconds(20);

    // How often the game is looked for while the panel waits.
    private static readonly TimeSpan GameLookedForEvery = TimeSpan.FromSeconds(3);

    private readonly Func<ModEntry, string, IProgress<ModInstallProgress>, CancellationToken, Task<string?>> _install;
    private readonly Func<Task> _afterInstall;
    private readonly Func<bool> _isGameRunning;
    private readonly Func<ModUpdateSet, bool> _needsAccess;
    private readonly Func<bool> _hasAccess;

    // Set by a new offer or by access coming back: the install then starts by itself once the game is closed.
    private bool _autoStartArmed;

    private ModUpdateSet? _offer;
    private ModUpdateState _state;
    private double _progress;
    private bool _isGameOpen;

    // Folds the panel away a while after a finished install.
    private readonly DispatcherTimer _foldAway =
        new() { Interval = DoneShownFor };

    private readonly DispatcherTimer _gamePoll =
        new() { Interval = GameLookedForEvery };
    private string _detail = string.Empty;
    private string _stepText = string.Empty;

    public ModUpdateViewModel(
        Func<ModEntry, string, IProgress<ModInstallProgress>, CancellationToken, Task<string?>> install,
        Func<Task> afterInstall,
        Func<bool> isGameRunning,
        Func<ModUpdateSet, bool>? needsAccess = null,
        Func<bool>? hasAccess = null
    )
    {
        _install = install;
        _afterInstall = afterInstall;
        _isGameRunning = isGameRunning;
        // Without these callbacks no set needs access and access always counts as held, so the
        // panel never goes to Locked.
        _needsAccess = needsAccess ?? (_ => false);
        _hasAccess = hasAccess ?? (() => true);
        _foldAway.Tick += (_, _) =>
        {
            _foldAway.Stop();
            // Only a Done panel folds away. If a new offer or retry has moved the state on in the
            // meantime, the tick leaves it alone.
            if (State == ModUpdateState.Done)
            {
                State = ModUpdateState.Hidden;
            }
        };
        _gamePoll.Tick += (_, _) => LookForGame();
        StartCommand = new RelayCommand(StartAsync, () => CanStart);
    }

    /// <summary>Installs every mod of the offer in order, then leaves a short verdict.</summary>
    public ICommand StartCommand { get; }

    public ModUpdateState State
    {
        get => _state;
        private set
        {
            if (Set(ref _state, value))
            {
                foreach (
                    var property in new[]
                    {
                        nameof(IsVisible),
                        nameof(IsAvailable),
                        nameof(IsWorking),
                        nameof(IsDone),
                        nameof(IsFailed),
                        nameof(IsLocked),
                        nameof(ShowsBar),
                        nameof(CanStart),
                        nameof(Title),
                        nameof(ActionText),
                        nameof(IsWaiting),
                    }
                )
                {
                    Raise(property);
                }
                RaiseNotice();
                // The game is only polled while the panel waits on the player, so that the start
                // button and the offer text follow whether the game is open.
                _gamePoll.IsEnabled = value is ModUpdateState.Available or ModUpdateState.Failed;
                // Lets the start button pick up CanStart again.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }

    public bool IsVisible => State != ModUpdateState.Hidden;
    public bool IsAvailable => State == ModUpdateState.Available;
    public bool IsWorking => State == ModUpdateState.Working;
    public bool IsDone => State == ModUpdateState.Done;
    public bool IsFailed => State == ModUpdateState.Failed;
    public bool IsLocked => State == ModUpdateState.Locked;

    /// <summary>Whether the panel is waiting rather than ready (see <see cref="ModUpdateNotice.IsWaiting"/>).</summary>
    public bool IsWaiting => ModUpdateNotice.IsWaiting(State);

    /// <summary>What the mods bar is saying, resolved from the state, the game and the progress (see <see
    /// cref="ModUpdateNotice"/>); `null` when it is saying nothing.</summary>
    public ModUpdateNoticeText? Notice => ModUpdateNotice.For(State, IsGameRunning, Progress);

    public bool HasNotice => Notice is not null;
    public string NoticeTitle => Notice?.Title ?? string.Empty;
    public string NoticeLine => Notice?.Line ?? string.Empty;

    /// <summary>Whether the game was running when last looked for.</summary>
    public bool IsGameRunning
    {
        get => _isGameOpen;
        private set
        {
            if (Set(ref _isGameOpen, value))
            {
                RaiseNotice();
            }
        }
    }

    public bool ShowsBar => State is ModUpdateState.Working or ModUpdateState.Done;
    /// <summary>
    /// Needs an offer, and a state of Available or Failed. Locked, Working, Done and Hidden never
    /// start.
    /// </summary>
    public bool CanStart => _offer is not null && State is ModUpdateState.Available or ModUpdateState.Failed;

    public string Title =>
        State switch
        {
            ModUpdateState.Working => "Mise à jour en cours",
            ModUpdateState.Done => "À jour",
            ModUpdateState.Failed => "La mise à jour n'a pas marché",
            ModUpdateState.Locked => "Mise à jour réservée aux membres",
            _ => "Mise à jour disponible",
        };

    public string ActionText => IsFailed ? "Réessayer" : "Installer";

    /// <summary>What this set amounts to, what the try did to get it, or why it stopped.</summary>
    public string Detail
    {
        get => _detail;
        private set => Set(ref _detail, value);
    }

    /// <summary>Which mod the bar is on and where its install stands, in the player's terms.</summary>
    public string StepText
    {
        get => _stepText;
        private set => Set(ref _stepText, value);
    }

    /// <summary>0..1 across the whole set (see <see cref="ModUpdateSet.Fraction"/>).</summary>
    public double Progress
    {
        get => _progress;
        private set
        {
            if (Set(ref _progress, value))
            {
                Raise(nameof(PercentText));
                RaiseNotice();
            }
        }
    }

    /// <summary>Percent across the whole set, under the bar.</summary>
    public string PercentText => Messages.FormatPercent(Progress);

    /// <summary>Takes the set the community now publishes: a set that is not within the one already offered (see <see
    /// cref="ModUpdateSet.IsWithin"/>) is offered again, and `null` folds the offer away. An install in progress
    /// is left alone.</summary>
    public void Offer(ModUpdateSet? offer)
    {
        if (State == ModUpdateState.Working)
        {
            return;
        }

        // This has to be worked out before _offer is replaced, because IsWithin compares the new
        // set with the one offered before.
        var superseded = offer is not null && !offer.IsWithin(_offer);

        _offer = offer;

        if (offer is null)
        {
            if (State is ModUpdateState.Available or ModUpdateState.Failed or ModUpdateState.Locked)
            {
                State = ModUpdateState.Hidden;
            }
            return;
        }

        // A set within the old one keeps a Failed or Locked state and its Detail. A larger set, or
        // a panel that was Hidden or Done, becomes a fresh offer that starts by itself.
        if (superseded || State is ModUpdateState.Hidden or ModUpdateState.Done)
        {
            _foldAway.Stop();
            _autoStartArmed = true;
            State = ModUpdateState.Available;
        }

        // After the state is set, so it can settle from Available and from Locked alike.
        ApplyAccess();
        LookForGame();
        Raise(nameof(CanStart));
    }

    /// <summary>Called when the launcher learns whether this machine has the access. Settles the offer only, never
    /// an install in progress or the verdict of one that ended.</summary>
    public void AccessChanged()
    {
        // A Done panel keeps its verdict and an install keeps running, whatever the access does.
        if (_offer is null || State is ModUpdateState.Hidden or ModUpdateState.Working or ModUpdateState.Done)
        {
            return;
        }

        // Access coming back after a lock arms the auto-start, as a new offer does.
        if (State == ModUpdateState.Locked && _hasAccess())
        {
            _autoStartArmed = true;
        }

        ApplyAccess();
        LookForGame();
    }

    private void ApplyAccess()
    {
        if (_offer is not { } set)
        {
            return;
        }

        // The panel waits only when the set needs access and the machine lacks it. Otherwise a
        // Locked panel goes back to Available.
        var waits = _needsAccess(set) && !_hasAccess();
        if (waits && State is ModUpdateState.Available or ModUpdateState.Failed)
        {
            Detail = Messages.ModUpdateLocked(set);
            State = ModUpdateState.Locked;
        }
        else if (!waits && State == ModUpdateState.Locked)
        {
            State = ModUpdateState.Available;
        }
    }

    private async Task StartAsync()
    {
        // This is checked again because the auto-start calls Execute directly, outside the
        // command's own guard.
        if (_offer is not { } run || !CanStart)
        {
            return;
        }

        _autoStartArmed = false;
        Detail = Messages.ModUpdateWorking(run);
        Progress = 0;
        // The first step is shown before any progress arrives. This expects the set to hold at
        // least one fix.
        StepText = Messages.ModUpdateStep(
            run,
            0,
            new ModInstallProgress(ModInstallStep.Downloading, 0, run.Fixes[0].Mod.SizeBytes)
        );
        // The state is set after Detail, Progress and StepText, so the first notice raised for
        // Working already shows 0 %.
        State = ModUpdateState.Working;
        for (var index = 0; index < run.Count; index++)
        {
            // Each mod gets its own copy of the index, so its progress callbacks keep pointing at
            // that mod.
            var current = index;
            var fix = run.Fixes[current];
            // None is passed as the token, so once started an install is never cancelled from
            // here. A non-null string is the failure text shown as the verdict.
            var failure = await _install(
                fix.Mod,
                fix.ModFolder,
                new Progress<ModInstallProgress>(step => Show(run, current, step)),
                CancellationToken.None
            );
            if (failure is not null)
            {
                // This one did not go, and a retry starts from it.
                Detail = failure;
                State = ModUpdateState.Failed;
                return;
            }

            // Once this one is on disk, a retry goes on from what is left.
            _offer = run.Rest(index + 1);
        }

        // Progress is pinned to 1 here, whatever the last report said.
        Progress = 1;
        StepText = Messages.ModUpdateVerifiedOf(run);
        Detail = Messages.ModUpdateDone(run);
        State = ModUpdateState.Done;
        // The panel folds after DoneShownFor unless a new offer stops the timer first.
        _foldAway.Start();
        // The verdict is already on screen before the follow-up work runs.
        await _afterInstall();
    }

    private void LookForGame()
    {
        IsGameRunning = _isGameRunning();
        if (State == ModUpdateState.Available && _offer is { } set)
        {
            // Only while the panel waits, so a verdict is never overwritten.
            Detail = IsGameRunning ? Messages.ModUpdateOfferGameRunning(set) : Messages.ModUpdateOffer(set);

            // Armed by an offer or by access coming back: starts once the game is closed.
            if (_autoStartArmed && !IsGameRunning && (!_needsAccess(set) || _hasAccess()))
            {
                // It is disarmed first, so a later poll cannot start it a second time.
                _autoStartArmed = false;
                StartCommand.Execute(null);
            }
        }
    }

    private void RaiseNotice()
    {
        Raise(nameof(Notice));
        Raise(nameof(HasNotice));
        Raise(nameof(NoticeTitle));
        Raise(nameof(NoticeLine));
    }

    private void Show(ModUpdateSet run, int index, ModInstallProgress step)
    {
        // Progress reported after the install ended is ignored.
        if (State != ModUpdateState.Working)
        {
            return;
        }

        // The fraction covers the whole set, not the current mod (see ModUpdateSet.Fraction).
        Progress = run.Fraction(index, step);
        StepText = Messages.ModUpdateStep(run, index, step);
    }
}
