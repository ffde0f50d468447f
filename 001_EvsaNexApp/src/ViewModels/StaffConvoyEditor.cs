/*
 * Backs the staff form that creates, confirms or edits a convoy. Every field is kept as raw text
 * and checked together through ConvoyForm.Problem. Each setter goes through Change, which raises
 * notices for the field, for Problem and for HasProblem, then asks WPF to re-check the commands,
 * so Save is enabled only while the form has no problem. The kind is locked when a slot is given.
 * City choice goes through a typed search that lists matching options. The host calls Request to
 * build the payload it sends, and it sets IsSending and Error around that send.
 */
using System.Globalization;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;

namespace EvsaNex.App.ViewModels;

public sealed partial class StaffConvoyEditor : ObservableObject
{
    private readonly Func<StaffConvoyEditor, Task> _save;
    private string _kind;
    private string _date;
    private string _time;
    private string _duration;
    private ConvoyCityOption? _city;
    private string _theme;
    private string _route;
    private string _host;
    private string _mentor;
    private string _maxPlayers;
    private string _notes;
    private string _reason = string.Empty;
    private string? _error;
    private ICommand? _chooseTheme;
    private ICommand? _chooseWelcome;
    private ICommand? _pickCity;

    public StaffConvoyEditor(ConvoyView? convoy, IReadOnlyList<ConvoyCityOption> cities, Func<StaffConvoyEditor, Task> save, Action close)
    {
        _save = save;
        Cities = cities;
        Existing = convoy?.Id;
        Slot = convoy?.Slot;
        SlotDay = convoy?.SlotDay;

        // An existing convoy's local start is split into a date text and a time text in invariant
        // formats, for example "2024-05-01" and "20:30". A new form leaves both empty.
        var local = convoy is null ? null : ConvoyRules.ParseLocal(convoy.LocalStart);
        _kind = convoy?.Kind ?? "theme";
        _date = local is null ? string.Empty : local.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        _time = local is null ? string.Empty : local.Value.ToString("HH:mm", CultureInfo.InvariantCulture);
        _duration = convoy is not null ? convoy.DurationMinutes.ToString(CultureInfo.InvariantCulture) : string.Empty;
        // The departure is matched by id against the offered cities. If the departure is not in
        // that list, the form starts with no city.
        _city = convoy?.Departure is { } departure ? cities.FirstOrDefault(option => option.City.Id == departure.Id) : null;
        _theme = convoy?.Theme ?? string.Empty;
        _route = convoy?.Route ?? string.Empty;
        _host = convoy?.Host ?? string.Empty;
        _mentor = convoy?.Mentor ?? string.Empty;
        _maxPlayers = convoy?.MaxPlayers?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        _notes = convoy?.Notes ?? string.Empty;

        // Editing takes precedence over confirming a slot, and a slot over a new convoy.
        Title = Existing is not null ? "MODIFIER LE DORLAVAN"
            : Slot is not null ? "CONFIRMER LE DORLAVAN"
            : "NOUVEAU DORLAVAN";
        // The save runs only when there is no problem and no send is in progress. IsSending raises
        // no notice itself, so its effect shows when the commands are next re-checked.
        SaveCommand = new RelayCommand(() => _save(this), () => Problem is null && !IsSending);
        CloseCommand = new RelayCommand(close);
    }

    public string Title { get; }
    public long? Existing { get; }
    /// <summary>The form edits a convoy that exists already.</summary>
    public bool IsEdit => Existing is not null;
    public string? Slot { get; }
    public string? SlotDay { get; }
    public bool IsKindFixed => Slot is not null;
    public IReadOnlyList<ConvoyCityOption> Cities { get; }
    public string ThemeKindLabel => ConvoyDisplay.KindName("theme");
    public string WelcomeKindLabel => ConvoyDisplay.KindName("welcome");
    public bool IsWelcome => _kind == "welcome";
    public bool IsTheme => _kind == "theme";

    public ICommand ChooseThemeCommand => _chooseTheme ??= new RelayCommand(() => ChooseKind("theme"), () => !IsKindFixed);
    public ICommand ChooseWelcomeCommand => _chooseWelcome ??= new RelayCommand(() => ChooseKind("welcome"), () => !IsKindFixed);

    /// <summary>
    /// Kind changes bypass Change, so the kind flags and the validity notices are raised here by
    /// hand.
    /// </summary>
    private void ChooseKind(string kind)
    {
        _kind = kind;
        Raise(nameof(IsWelcome));
        Raise(nameof(IsTheme));
        Raise(nameof(Problem));
        Raise(nameof(HasProblem));
    }

    private string? _citySearch;
    public string CitySearch
    {
        get => _citySearch ?? string.Empty;
        // The search only refreshes the match list. It does not change validity.
        set { if (Set(ref _citySearch, value)) Raise(nameof(CityMatches)); }
    }

    public IReadOnlyList<ConvoyCityOption> CityMatches
    {
        get
        {
            var typed = CitySearch.Trim();
            // Fewer than two characters after trimming gives no matches.
            if (typed is null || typed.Length < 2) return [];
            // Names that start with the typed text come first. Options whose label contains it,
            // but whose name does not start with it, come after. The list stops at eight.
            var start = Cities.Where(option => option.City.Name.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase));
            var contains = Cities.Where(option =>
                !option.City.Name.StartsWith(typed, StringComparison.CurrentCultureIgnoreCase) &&
                option.Label.Contains(typed, StringComparison.CurrentCultureIgnoreCase));
            return [.. start.Concat(contains).Take(8)];
        }
    }

    public ICommand PickCityCommand => _pickCity ??= new RelayCommand<ConvoyCityOption>(option =>
    {
        City = option;
        // Clearing the search empties the match list once a city is picked.
        CitySearch = string.Empty;
    });

    public string CityChosen => City is { } c ? $"Ville choisie : {c.Label}" : "Aucune ville choisie.";

    public string Date { get => _date; set => Change(ref _date, value); }
    public string Time { get => _time; set => Change(ref _time, value); }
    public string Duration { get => _duration; set => Change(ref _duration, value); }
    public ConvoyCityOption? City { get => _city; set => Change(ref _city, value, also: nameof(CityChosen)); }
    public string Theme { get => _theme; set => Change(ref _theme, value); }
    public string Route { get => _route; set => Change(ref _route, value); }
    public string Host { get => _host; set => Change(ref _host, value); }
    public string Mentor { get => _mentor; set => Change(ref _mentor, value); }
    public string MaxPlayers { get => _maxPlayers; set => Change(ref _maxPlayers, value); }
    public string Notes { get => _notes; set => Change(ref _notes, value); }
    public string Reason { get => _reason; set => Change(ref _reason, value); }

    public string CityHint => "Tape le début du nom : seules les villes du jeu sont acceptées. « DLC » : il faut le DLC de cet État pour y aller.";
    public string NotesHint => "Les notes sont visibles par les joueurs (site, Discord, lanceur).";

    public string SaveLabel => "Enregistrer";

    public string? Problem => ConvoyForm.Problem(_kind, _date, _time, _duration, _city?.City, _theme, _route, _host, _mentor, _maxPlayers, _notes);
    public bool HasProblem => Problem is not null;
    public bool IsSending { get; set; }

    public string? Error { get => _error; set => Set(ref _error, value); }

    /// <summary>
    /// Request assumes a city has been chosen. The mentor is sent only for a welcome convoy, and
    /// the reason only when editing.
    /// </summary>
    public ConvoyRequest Request() => ConvoyForm.Request(_kind, _date, _time, _duration, Slot, SlotDay, _city!.City, _theme, _route, _host, IsWelcome ? _mentor : null, _maxPlayers, _notes, IsEdit ? _reason : null);

    public ICommand SaveCommand { get; }
    public ICommand CloseCommand { get; }

    private void Change<T>(ref T field, T value, [System.Runtime.CompilerServices.CallerMemberName] string? name = null, string? also = null)
    {
        // Setting an equal value returns early, so it raises no notices and triggers no re-check.
        if (Equals(field, value)) return;
        field = value;
        Raise(name);
        if (also is not null) Raise(also);
        Raise(nameof(Problem));
        Raise(nameof(HasProblem));
        // This makes WPF ask each command again whether it can run, which updates Save after every
        // edit.
        CommandManager.InvalidateRequerySuggested();
    }
}
