using System.IO;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Checks;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Game;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Settings;

namespace EvsaNex.App.ViewModels;

/// <summary>The in-app side of the launcher's Driving settings section: which experience this ATS profile will have at the next game start and one tick box per driving option.</summary>
public sealed partial class DrivingViewModel : ObservableObject
{
	private readonly LauncherServices _services;
	private readonly PendingProfileChanges _changes;
	private readonly Func<AppSettings> _getSettings;
	private readonly Action<AppSettings> _saveSettings;
	private readonly Func<RankingView> _ranking;
	private readonly Func<string> _shifter;
	private Action? _afterConfirm;
	private string? _downQuestion;

	/// <param name="ranking">What the driver's community ranking currently is, so that giving it up is asked for first. Defaults to nothing for the callers with no session: nothing is then asked.</param>
	public DrivingViewModel(LauncherServices services, PendingProfileChanges changes, Func<AppSettings> getSettings, Action<AppSettings> saveSettings, Func<RankingView>? ranking = null, Func<string>? shifter = null)
	{
		_services = services;
		// Without a session, the ranking and the shifter give null. The questions built from them
		// are then expected to come back empty, so nothing is asked.
		_ranking = ranking ?? (() => null!);
		_shifter = shifter ?? (() => null!);
		_changes = changes;
		_getSettings = getSettings;
		_saveSettings = saveSettings;

		foreach (var preset in DrivingPresets.All)
			Presets.Add(new DrivingPresetCard(preset));

		foreach (var setting in DrivingOptions.All)
			Options.Add(new DrivingOptionRow(setting.Option, ChooseOption));

		OpenCommand = new RelayCommand(Open, null);
		CloseCommand = new RelayCommand(Close, null);
		SelectProfileCommand = new RelayCommand<DrivingProfileChoice>(SelectProfile);
		SelectPresetCommand = new RelayCommand<DrivingPresetCard>(Choose);
		ApplyCommand = new RelayCommand(ApplySelected, CanApply);
		ConfirmDownCommand = new RelayCommand(ConfirmDown, null);
		CancelDownCommand = new RelayCommand(CancelDown, null);
		RestoreCommand = new RelayCommand(Restore, CanRestore);
	}

	/// <summary>The profiles found on this account.</summary>
	public ObservableCollection<DrivingProfileChoice> Profiles { get; } = [];

	/// <summary>The experiences to choose from.</summary>
	public ObservableCollection<DrivingPresetCard> Presets { get; } = [];

	/// <summary>The options, each acting on its own.</summary>
	public ObservableCollection<DrivingOptionRow> Options { get; } = [];
	public string OptionsLabel => "TES OPTIONS";
	public string OptionsLead => "Elles ne changent pas avec l'expérience choisie. Coche ou décoche : c'est appliqué tout de suite.";

	public ICommand OpenCommand { get; }
	public ICommand CloseCommand { get; }
	public ICommand SelectProfileCommand { get; }
	public ICommand SelectPresetCommand { get; }
	public ICommand ApplyCommand { get; }
	public ICommand RestoreCommand { get; }
	public ICommand ConfirmDownCommand { get; }
	public ICommand CancelDownCommand { get; }

	/// <summary>What the driver's ranking stops being if the chosen change is kept, for as long as that question is asked; nothing has been written when it appears.</summary>
	public string? DownQuestion
	{
		get => _downQuestion;
		// IsConfirmingDown is computed from the question, so it is raised only when the question
		// actually changes.
		private set { if (Set(ref _downQuestion, value)) Raise(nameof(IsConfirmingDown)); }
	}

	/// <summary>Whether a question is being asked right now.</summary>
	public bool IsConfirmingDown => _downQuestion is not null;
	public string DownYes => "Oui";
	public string DownNo => "Non";
	private bool _isOpen;
	private string? _atsDocuments;
	private DrivingProfileChoice? _profile;
	private DrivingPreset? _current;
	private DrivingPreset? _pending;
	private string? _message;

	public bool IsOpen { get => _isOpen; set => Set(ref _isOpen, value); }
	public string Title => "Expérience de conduite";
	public string Lead => "Choisis comment ton camion se conduit : les aides à la conduite et la physique du jeu, pour un de tes profils.";

	public string Note =>
		"Une expérience ne change jamais tes touches, ta caméra, ton affichage ni tes options. Si le jeu est ouvert, ton choix attend le prochain départ par le bouton Jouer. Steam Cloud enverra le profil à la prochaine ouverture du jeu.";

	public string SharedNote => Messages.DrivingSharedNote;
	public string ProfileLabel => "PROFIL";
	public string NoProfile => "Aucun profil d'American Truck Simulator sur ce PC. Lance le jeu une fois, crée ton profil, quitte le jeu, puis reviens ici.";

	public bool HasProfiles => Profiles.Count > 0;

	public string CurrentText => Messages.DrivingCurrent(_current);

	public string? PendingText => _pending is { } pending ? Messages.DrivingPending(pending) : null;

	public string? Message { get => _message; private set => Set(ref _message, value); }

	private DrivingPreset? SelectedPreset => Presets.FirstOrDefault(card => card.IsSelected)?.Preset;

	public void Open()
	{
		LoadProfiles();
		Message = null;
		IsOpen = true;
	}

	private void LoadProfiles()
	{
		var environment = _services.Detector.Detect();
		_atsDocuments = environment.AtsDocumentsPath;

		Profiles.Clear();
		// Profiles are sorted by name with case ignored, in the current culture. The last played
		// profile is selected, or none when it is not found.
		foreach (var profile in environment.Profiles.OrderBy(profile => profile.Name, StringComparer.CurrentCultureIgnoreCase))
			Profiles.Add(new DrivingProfileChoice(profile));

		// Profiles is refilled in place, so the count has to be raised by hand for the empty-state
		// text.
		Raise(nameof(HasProfiles));
		SelectProfile(Profiles.FirstOrDefault(choice => choice.Profile == environment.LastPlayedProfile));
	}

	private void SelectProfile(DrivingProfileChoice? choice)
	{
		_profile = choice;
		foreach (var profile in Profiles)
			profile.IsSelected = ReferenceEquals(profile, choice);

		Message = null;
		// Clearing the card first means that, for a profile with no pending or detected
		// experience, the previous profile's choice never stays selected.
		Select(null);
		ShowState();
	}

	private void Select(DrivingPreset? preset)
	{
		foreach (var card in Presets)
			card.IsSelected = card.Preset == preset;

		// Apply and Restore can change with the selection, so WPF is asked to query them again.
		CommandManager.InvalidateRequerySuggested();
	}

	/// <summary>What is stored both in the game's files and in the launcher's own local choices right now, for the chosen ATS profile.</summary>
	private void ShowState()
	{
		var files = Files();
		var pending = files is null ? null : PendingProfileChanges.PendingFor(_getSettings(), files.ProfileConfig);

		_current = files is null ? null : DrivingPresetService.Detect(files);
		_pending = pending?.Preset;

		foreach (var card in Presets)
			card.IsCurrent = card.Preset == _current;

		foreach (var row in Options)
			row.Show(pending?.OptionOf(row.Option) ?? files is not null && DrivingPresetService.IsOn(row.Option, files), pending?.OptionOf(row.Option).HasValue == true, files is not null);

		Raise(nameof(CurrentText));
		Raise(nameof(PendingText));

		// The pending choice comes first because it is what the next launch will apply. Without
		// one, the detected experience is marked. Without either, the card already selected keeps
		// its mark.
		Select(_pending ?? _current ?? SelectedPreset);
	}

	private DrivingConfigFiles? Files() =>
		_profile is not null && _atsDocuments is not null
			? DrivingConfigFiles.For(_profile.Profile, _atsDocuments)
			: null;

	private void Apply() => Change(files =>
	{
		// ApplyCommand only runs when CanApply allows it, and that is expected to require a
		// selected card.
		var preset = SelectedPreset!.Value;
		var result = _changes.ChoosePreset(preset, files, _getSettings());
		_saveSettings(result.Settings);
		_services.Log.Info($"Driving preset {preset} for profile {_profile!.Profile.FolderName}: {result.Outcome}.");

		return result.Outcome switch
		{
			ProfileChangeOutcome.Applied => "C'est fait. Ouvre le jeu : ton profil roule avec ces réglages." + Messages.DrivingSharedReminder,
			ProfileChangeOutcome.Pending => "Ce sera appliqué au prochain lancement par le bouton Jouer, sauf si tu changes ces réglages dans le jeu d'ici là." + Messages.DrivingSharedReminder,
			_ => "Ce profil roule déjà avec ces réglages.",
		};
	}, "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie.");

	private void ChooseOption(DrivingOptionRow row, bool isOn)
	{
		// Only turning this option off can cost a driver their ranking.
		string? question = null;
		// Only the non-synchronized gearbox turned off can cost the ranking. Turning any option on,
		// or changing any other option, never asks and is written at once.
		if (row.Option == DrivingOption.NonSynchronizedGearbox && !isOn && Files() is { } files)
			if (Fingerprint(files) is { } fingerprint)
				question = RankingAdvice.DownQuestion(_ranking(), RankingAdvice.AfterGearbox(nonSync: false, fingerprint, _shifter()));

		AskThen(question, () => WriteOption(row, isOn));

		// While the question is open, the tick box already shows the new state. Reading the files
		// again puts it back to what is stored until the driver answers.
		if (question is not null)
			ShowState();
	}

	private void WriteOption(DrivingOptionRow row, bool isOn) => Change(files =>
	{
		var result = _changes.ChooseOption(row.Option, isOn, files, _getSettings());
		_saveSettings(result.Settings);
		_services.Log.Info($"Driving option {row.Option} {(isOn ? "on" : "off")} for profile {_profile!.Profile.FolderName}: {result.Outcome}.");

		return result.Outcome == ProfileChangeOutcome.Pending
			? "Ce sera appliqué au prochain lancement par le bouton Jouer, sauf si tu changes ces réglages dans le jeu d'ici là."
			: Messages.DrivingOptionApplied(row.Option, isOn);
	}, "Le fichier config_local.cfg de ce profil manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie.");

	private void Restore() => Change(files =>
	{
		// No experience choice is pending any more.
		_saveSettings(PendingProfileChanges.WithoutDrivingChoices(_getSettings(), files.ProfileConfig));

		var result = _changes.Presets.Restore(files);
		_services.Log.Info($"Driving settings of profile {_profile!.Profile.FolderName} restore: {result.LogText}.");

		return Messages.DrivingRestoreOutcome(result, _services.Paths.SettingsBackupsFolder);
	}, "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie.");

	/// <summary>Applies <paramref name="change"/> at once when there is nothing to ask; otherwise keeps it until the question is answered.</summary>
	private void AskThen(string? question, Action change)
	{
		if (question is null)
		{
			change();
			return;
		}

		// Only one change waits at a time. A new question replaces the change that was waiting
		// before.
		_afterConfirm = change;
		DownQuestion = question;
	}

	private void ConfirmDown()
	{
		// The change is taken and cleared before it runs, so a second confirm has nothing left to
		// invoke.
		var change = _afterConfirm;
		_afterConfirm = null;
		// The question goes away before the change is written. The change ends in ShowState, so
		// the panel shows what was written with no question open.
		DownQuestion = null;
		change?.Invoke();
	}

	private void CancelDown()
	{
		// The waiting change is dropped without being written.
		_afterConfirm = null;
		DownQuestion = null;
		Message = "Rien n'a changé : tu restes dans ton classement.";
		ShowState();
	}

	/// <summary>
	/// Every write goes through here. Without a chosen profile or a documents folder nothing is
	/// written and the message stays as it was. Whatever happens, the state is read again
	/// afterwards.
	/// </summary>
	private void Change(Func<DrivingConfigFiles, string> change, string missingFileMessage = "Un fichier config.cfg manque. Lance le jeu une fois avec ce profil, quitte-le, puis réessaie.")
	{
		var files = Files();
		if (files is null) return;

		try { Message = change(files); }
		catch (GameRunningException) { Message = "American Truck Simulator est ouvert. Ferme le jeu, puis réessaie : il réécrit ses réglages en quittant."; }
		catch (FileNotFoundException) { Message = missingFileMessage; }
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
		{
			_services.Log.Error("Driving settings change failed", exception);
			Message = exception.Message;
		}

		ShowState();
	}

	/// <summary>What has to be asked beforehand when applying this experience would cost the driver their ranking.</summary>
	private string? Down(DrivingPreset? preset)
	{
		// With no card selected, or no files, there is nothing to ask and Apply goes ahead at
		// once.
		if (preset is not { } chosen || Files() is not { } files)
			return null;

		// Unlike an option change, this asks even when the fingerprint is null. RankingAdvice is
		// left to handle the unreadable case.
		return RankingAdvice.DownQuestion(_ranking(), RankingAdvice.AfterPreset(chosen, Fingerprint(files), _shifter()));
	}

	/// <summary>What the files say for this profile right now, or nothing when they cannot be read.</summary>
	private static DrivingFingerprint? Fingerprint(DrivingConfigFiles files)
	{
		try { return DrivingFingerprint.Read(files); }
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException) { return null; }
	}

	private void Close() => IsOpen = false;

	private void Choose(DrivingPresetCard card) => Select(card.Preset);

	private void ApplySelected() => AskThen(Down(SelectedPreset), Apply);

	private bool CanApply() => _profile is not null && SelectedPreset is not null;

	private bool CanRestore() => _profile is not null;
}
