using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Journal;
using EvsaNex.Core.Tutorial;

namespace EvsaNex.App.ViewModels;

public sealed class TutorialViewModel : ObservableObject
{
    private readonly Func<string, bool> _openSitePage;
    private TutorialLanguage _language;
    private IReadOnlyList<TutorialScreen> _screens;
    private bool _isOpen;
    private int _index;

    public TutorialViewModel(Func<string, bool> openSitePage, TutorialLanguage language)
    {
        _openSitePage = openSitePage;
        _language = language;
        // Screens are built from the built-in journal rules in the language given, so the tutorial
        // never waits on the feed.
        _screens = TutorialScreens.Build(JournalRules.BuiltIn, language);

        NextCommand = new RelayCommand(() => Go(_index + 1), () => !IsLast);
        BackCommand = new RelayCommand(() => Go(_index - 1), () => !IsFirst);
        DoneCommand = new RelayCommand(() => Close(TutorialOutcome.Seen));
        // Skipping counts as completed, the same as Done; only Later postpones.
        SkipCommand = new RelayCommand(() => Close(TutorialOutcome.Seen));
        LaterCommand = new RelayCommand(() => Close(TutorialOutcome.Later));
        ToggleLanguageCommand = new RelayCommand(ToggleLanguage);
        OpenSiteCommand = new RelayCommand(() => _openSitePage(TutorialScreens.SitePath(_language)));
    }

    public event Action<TutorialOutcome>? Closed;

    public ICommand NextCommand { get; }
    public ICommand BackCommand { get; }
    public ICommand DoneCommand { get; }
    public ICommand SkipCommand { get; }
    public ICommand LaterCommand { get; }
    public ICommand ToggleLanguageCommand { get; }
    public ICommand OpenSiteCommand { get; }

    public bool IsOpen { get => _isOpen; private set => Set(ref _isOpen, value); }

    public TutorialLanguage Language => _language;

    // --- the current screen

    public IReadOnlyList<TutorialScreen> Screens => _screens;

    public int Index => _index;

    /// <summary>
    /// Valid only while the screens list is non-empty; the clamps elsewhere keep the index inside
    /// it.
    /// </summary>
    public TutorialScreen Current => _screens[_index];

    public TutorialLabels Labels => TutorialScreens.Labels(_language);

    public bool IsFirst => _index == 0;

    public bool IsLast => _index == _screens.Count - 1;

    public string ProgressText => TutorialLabels.Progress(_index + 1, _screens.Count);

    /// <summary>The progress as it is read aloud: a reader shouldn't spell out "slash".</summary>
    public string ProgressSpoken => _language == TutorialLanguage.French
        ? $"Écran {_index + 1} sur {_screens.Count}"
        : $"Screen {_index + 1} of {_screens.Count}";

    public string Title => Current.Title;
    public string Text => Current.Text;

    /// <summary>Whether this screen points at a button: text-only readers don't need the note.</summary>
    public bool HasPointer => Current.PointsAtLabel is not null;

    /// <summary>The note that goes with the highlighted button: never the colour alone.</summary>
    public string PointerLine => Current.PointsAtLabel is { } label ? Labels.PointsAtPrefix + label : string.Empty;

    public bool HasPayBars => Current.Art == TutorialArt.PayBars;
    public bool HasRigs => Current.Art == TutorialArt.Rigs;
    public bool HasSteps => Current.Art == TutorialArt.Steps;

    public IReadOnlyList<NumberedStep> Steps => Current.Steps
        .Select((step, index) => new NumberedStep(index + 1, step.Heading, step.Body))
        .ToList();

    public IReadOnlyList<TutorialBar> Bars => Current.Bars;

    /// <summary>What the picture conveys, for someone who can't see it: the full sentence.</summary>
    public string ArtDescription => Current.ArtDescription;

    /// <summary>The last screen leads to the site page with the whole history: this button only appears there.</summary>
    public bool OffersSite => Current.Id == "cest-parti";

    /// <summary>What the screen points at, for the highlight.</summary>
    public string? PointsAt => Current.PointsAt;

    /// <summary>
    /// Raised whenever the screen or its language changes.
    /// </summary>
    public event Action? ScreenChanged;

    // --- the language: the driver's first decision, and the one they can change

    /// <summary>
    /// Switches the screens to another language, keeping the current position.
    /// </summary>
    public void UseLanguage(TutorialLanguage language)
    {
        if (language == _language)
        {
            return;
        }

        _language = language;
        // The index is kept as it is; this assumes both languages build the same number of
        // screens.
        _screens = TutorialScreens.Build(JournalRules.BuiltIn, _language);
        // Language is raised on its own because RaiseAll does not list it.
        RaiseAll();
        Raise(nameof(Language));
    }

    // --- opening, closing, moving

    /// <summary>
    /// First screen by default; can also open straight to a given screen.
    /// </summary>
    public void Open(int screen = 0)
    {
        // Rebuilt on every open, so the screens always match the current language.
        _screens = TutorialScreens.Build(JournalRules.BuiltIn, _language);
        // An out-of-range screen is pulled into range: -3 opens the first screen and 99 opens the
        // last.
        _index = Math.Clamp(screen, 0, _screens.Count - 1);
        RaiseAll();
        IsOpen = true;
    }

    /// <summary>
    /// Closes without reporting an outcome.
    /// </summary>
    public void Dismiss() => IsOpen = false;

    private void Go(int index)
    {
        // Going before the first or past the last screen stays put and raises nothing.
        int clamped = Math.Clamp(index, 0, _screens.Count - 1);
        if (clamped == _index)
        {
            return;
        }

        _index = clamped;
        RaiseAll();
    }

    private void ToggleLanguage()
        => UseLanguage(_language == TutorialLanguage.French ? TutorialLanguage.English : TutorialLanguage.French);

    private void Close(TutorialOutcome outcome)
    {
        IsOpen = false;
        Closed?.Invoke(outcome);
    }

    private void RaiseAll()
    {
        foreach (string name in new[]
        {
            nameof(Index), nameof(Current), nameof(Labels), nameof(IsFirst), nameof(IsLast),
            nameof(ProgressText), nameof(ProgressSpoken), nameof(Title), nameof(Text),
            nameof(HasPointer), nameof(PointerLine), nameof(HasPayBars), nameof(HasRigs), nameof(HasSteps),
            nameof(Steps), nameof(Bars), nameof(ArtDescription), nameof(OffersSite), nameof(PointsAt),
        })
        {
            Raise(name);
        }

        // Listeners hear of the change after the bindings have been updated, and Next and Back are
        // asked again because IsFirst and IsLast may have flipped.
        ScreenChanged?.Invoke();
        CommandManager.InvalidateRequerySuggested();
    }
}

/// <summary>
/// A tutorial step with its number, ready to list.
/// </summary>
public sealed record NumberedStep(int Number, string Heading, string Body);
