using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// <para>
/// The cards of LES PREMIERS MILLES. The page calls
/// <see cref="Refresh"/> after anything it just did, and everything below
/// re-reads truth - so a card left open by accident fills itself in again the
/// next time the thing it asked for has been done.
/// </para>
/// <para>
/// Every word comes from <see cref="JoinGuide"/>, which holds both languages,
/// read through the language function this was given.
/// </para>
/// </summary>
public sealed class JoinGuideViewModel : ObservableObject
{
    private readonly Func<JoinGuideFacts> _facts;
    private readonly Func<TutorialLanguage> _language;
    private readonly Func<bool> _mayShow;
    private readonly Func<int> _progress;
    private readonly Action<int> _saveProgress;

    private JoinGuideStep? _step;
    private JoinGuideStep? _sample;
    private bool _later;
    private bool _isShown;

    public JoinGuideViewModel(
        Func<JoinGuideFacts> facts,
        Func<TutorialLanguage> language,
        Func<bool> mayShow,
        Func<int> progress,
        Action<int> saveProgress)
    {
        _facts = facts;
        _language = language;
        _mayShow = mayShow;
        _progress = progress;
        _saveProgress = saveProgress;

        // Later is held only in memory and never saved, so it lasts until this object is rebuilt.
        LaterCommand = new RelayCommand(() => { _later = true; Refresh(); });
        // Finishing stores progress 2, past the departure mark that Departed writes.
        FinishCommand = new RelayCommand(() => { _saveProgress(2); Refresh(); });
    }

    public ICommand LaterCommand { get; }
    public ICommand FinishCommand { get; }

    /// <summary>The step the card is showing; null when none is.</summary>
    public JoinGuideStep? Step => _step;

    public bool IsShown
    {
        get => _isShown;
        private set => Set(ref _isShown, value);
    }

    public JoinGuideCard? Card =>
        _step is { } step ? JoinGuide.Card(step, _language()) : null;

    public JoinGuideLabels Labels => JoinGuide.Labels(_language());

    /// <summary>
    /// The card's lines, each paired with its number, starting at 1.
    /// </summary>
    public IReadOnlyList<NumberedStep> Lines =>
        Card is not { } card
            ? []
            : [.. card.Lines.Select((line, index) => new NumberedStep(index + 1, string.Empty, line))];

    public string? PointsAt => Card?.PointsAt;

    public bool HasArrow => PointsAt is not null;

    /// <summary>
    /// Records the departure as progress, unless progress is already past it,
    /// and re-reads.
    /// </summary>
    public void Departed()
    {
        // Progress only moves forward: a value of 1 or more is left as it is.
        if (_progress() < 1)
        {
            _saveProgress(1);
        }

        Refresh();
    }

    public bool IsLastStep => _step == JoinGuideStep.InGame;

    /// <summary>
    /// The Academy's MONTRER buttons: put a page of the guide on screen and
    /// leave it there. A sample wins over what really happened and shows even
    /// where the guide otherwise may not; the "later" button still hides it.
    /// </summary>
    public void ShowSample(int step)
    {
        // The step number is clamped to 1-4, so any out-of-range value still shows the first or
        // last card.
        _sample = (JoinGuideStep)Math.Clamp(step, 1, 4);
        Refresh();
    }

    public void Refresh()
    {
        // A sample replaces the real step read from the facts, so while one is set the card never
        // follows actual progress.
        var current = _sample ?? JoinGuide.Current(_facts());
        // Raising every property only when the step changes keeps repeated refreshes from
        // redrawing an unchanged card.
        if (current != _step)
        {
            _step = current;
            Raise(string.Empty);
        }

        // A sample shows even where the guide may not, but the later flag hides every card, sample
        // or not, for the life of this object.
        IsShown = _step is not null && !_later && (_sample is not null || _mayShow());
    }

    /// <summary>
    /// Card, labels and lines are all read through the language function, so raising everything is
    /// enough to redraw them in the new language.
    /// </summary>
    public void LanguageChanged() => Raise(string.Empty);
}
