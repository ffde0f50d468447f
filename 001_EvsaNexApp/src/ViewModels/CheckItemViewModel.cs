using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Vue mutable d'un <see cref="CheckItem"/>, avec l'état du bouton-réparation.
/// </summary>
public sealed class CheckItemViewModel : ObservableObject
{
    private bool _isBusy;
    private string _progressText = string.Empty;
    private double _progress;
    private string? _note;
    private CancellationTokenSource? _cancellation;

    public CheckItemViewModel(CheckItem item, Func<CheckItemViewModel, Task> runFix, Action<Exception> onError)
    {
        Item = item;
        ButtonCommand = new RelayCommand(() =>
        {
            // One button both starts and cancels. IsBusy only turns true through BeginWork, so
            // clicks before that start another run.
            if (IsBusy)
            {
                _cancellation?.Cancel();
                return Task.CompletedTask;
            }

            // The returned task is discarded, so RunFixAsync catches every failure itself and
            // hands it to onError; nothing else observes it.
            _ = RunFixAsync(runFix, onError);
            return Task.CompletedTask;
        }, () => HasFix);
    }

    public CheckItem Item { get; }

    /// <summary>
    /// La ligne concerne les mods.
    /// </summary>
    public bool IsModCheck => JoinGuide.IsModLine(Item);

    /// <summary>
    /// Vrai si cette ligne vient juste de passer Ok.
    /// </summary>
    public bool JustTurnedOk { get; init; }

    public string Title => Item.Title;

    public string Detail => Item.Detail;

    public CheckStatus Status => Item.Status;

    /// <summary>Vrai pour les lignes qui se résolvent avec un bouton.</summary>
    public bool HasFix => Item.Fix is not null;

    public ICommand ButtonCommand { get; }

    public string ButtonLabel => IsBusy ? "Annuler" : Item.Fix?.Label ?? string.Empty;

    /// <summary>Vrai pendant la réparation ; le bouton bascule alors en "Annuler".</summary>
    public bool IsBusy
    {
        get => _isBusy;
        private set
        {
            // ButtonLabel depends on IsBusy, so it is raised only when the value really changes.
            if (Set(ref _isBusy, value))
            {
                Raise(nameof(ButtonLabel));
            }
        }
    }

    public double Progress
    {
        get => _progress;
        set => Set(ref _progress, value);
    }

    public string ProgressText
    {
        get => _progressText;
        set => Set(ref _progressText, value);
    }

    /// <summary>Dernier message du travail en cours.</summary>
    public string? Note
    {
        get => _note;
        set => Set(ref _note, value);
    }

    /// <summary>
    /// Clears the previous run's progress and note before showing the busy state. The returned
    /// token is cancelled by the button while busy.
    /// </summary>
    public CancellationToken BeginWork()
    {
        _cancellation = new CancellationTokenSource();
        Progress = 0;
        ProgressText = string.Empty;
        Note = null;
        IsBusy = true;
        return _cancellation.Token;
    }

    public void EndWork()
    {
        // Nulling the source afterwards makes a later cancel click a no-op through the null check.
        IsBusy = false;
        _cancellation?.Dispose();
        _cancellation = null;
    }

    /// <summary>
    /// Any exception from runFix, cancellation included, goes to onError.
    /// </summary>
    private async Task RunFixAsync(Func<CheckItemViewModel, Task> runFix, Action<Exception> onError)
    {
        try
        {
            await runFix(this);
        }
        catch (Exception ex)
        {
            onError(ex);
        }
    }
}
