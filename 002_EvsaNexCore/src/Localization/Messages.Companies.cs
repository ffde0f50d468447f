using EvsaNex.Core.Community.Cards;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Community;

using EvsaNex.Core.Mods;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;

namespace EvsaNex.Core.Localization;

public static partial class Messages
{
	public static string AccessHintTerms(int version) => $"Lis les conditions d'utilisation (version {version}) et accepte-les.";

	// The notice shown when the terms changed since the driver accepted them.
	public static string AccessHintTermsOutdated(int version)
		=> $"Nos conditions ont changé (version {version}) : relis-les et accepte-les pour continuer à recevoir les mises à jour.";

	// The age line on the mod's terms screen.
	public static string AccessSixteen(int version)
		=> $"J'ai 16 ans ou plus, et j'ai lu et j'accepte les conditions d'utilisation du mod Overdrive (version {version}) et le règlement du Bunker QC.";

	// The terms page on the site, relative to its address.
	public static System.Uri? AccessTermsPage(Uri? website) => website == null ? null : new Uri(website, "conditions/");

	// A mod update the driver needs but may not take yet: what arrived, and what
	// he must do to receive it.
	public static string ModUpdateLocked(ModUpdateSet set)
		=> Arrived(set) + " Lie ton Steam et ton Discord et accepte les conditions pour recevoir les mises à jour.";

	// The reason under the Access area, whatever the refusal is called.
	public static string AccessRefusal(string code, int termsVersion = 3)
		=> code switch
		{
			"access_banned" => AccessBanned,
			"access_discord_required" => AccessHintDiscord,
			"access_role_required" => AccessHintRole,
			"access_role_unverified" => AccessHintRoleUnverified,
			"access_terms_required" => AccessHintTerms(termsVersion),
			// Their terms changed: the notice carries the new version.
			"access_terms_outdated" => AccessHintTermsOutdated(termsVersion),
			"access_sign_in_required" => AccessHintSteam,
			// The download authorization went stale or never arrived: retry gets a fresh one.
			"access_grant_invalid" or "access_grant_required" => "L'autorisation de téléchargement a expiré. Clique sur « Réessayer ».",
			"file_changed" => "Une nouvelle version est arrivée pendant le téléchargement. Clique sur « Réessayer ».",
			"too_fast" => "Trop de demandes d'un coup. Attends une minute, puis réessaie.",
			"age_required" => "Coche « J'ai 16 ans ou plus » pour accepter les conditions.",
			_ => AccessOffline
		};

	// The strays, plainly: which files, where they will be put, and that this
	// moves files and deletes nothing.
	public static string StrayModsFound(IReadOnlyList<string> files, string asideRoot) =>
		$"{Count(files.Count, "fichier", "fichiers")} de ton dossier mod {(files.Count > 1 ? "sont pas des modules" : "est pas un module")} d'Overdrive d'aujourd'hui : " +
		$"{string.Join(", ", files)}. Une vieille copie peut se charger en même temps que les modules (deux copies actives) ou remettre d'anciens fichiers. " +
		$"« {StrayModsFix} » {(files.Count > 1 ? "les déplace" : "le déplace")}, jeu fermé, dans {asideRoot} : rien est supprimé, tu peux {(files.Count > 1 ? "les remettre" : "le remettre")} si c'est un mod à toi.";

	// After the regroup: how many went aside and where.
	public static string StrayModsMoved(int count, string folder) =>
		$"{Count(count, "fichier mis", "fichiers mis")} de côté dans {folder}. Rien a été supprimé.";

	// The unsubscribe nudge, one entry per mod: its name, and its note when there is one.
	public static string RetiredWorkshopFound(IReadOnlyList<RetiredWorkshopMod> mods) =>
		$"Steam garde encore {Count(mods.Count, "vieux mod", "vieux mods")} du Workshop qui {(mods.Count > 1 ? "sont" : "est")} plus dans la liste d'Overdrive : " +
		$"{string.Join(", ", mods.Select(mod => mod.Note == null ? mod.Name : $"{mod.Name} ({mod.Note})"))}. " +
		$"{(mods.Count > 1 ? "Ce qu'ils faisaient est maintenant dans Overdrive : actifs, ils passent par-dessus (sons des moteurs, miroirs, physique ou trafic). " : "Ce qu'il faisait est maintenant dans Overdrive : actif, il passe par-dessus (sons des moteurs, miroirs, physique ou trafic). ")}" +
		$"Désabonne-toi dans Steam : « {RetiredWorkshopFix} », puis « Se désabonner »{(mods.Count > 1 ? " sur chacun" : string.Empty)}. Le lanceur touche jamais au Workshop.";

	// A driver community card: section labels in both languages.
	public static string CardStandingKicker(bool en) => en ? "STANDING" : "SON CLASSEMENT";
	/// <summary>
	/// The French labels reuse the company card's week and month headings so both cards read the
	/// same.
	/// </summary>
	public static string CardWeekPlaces(bool en) => en ? "THIS WEEK" : CompanyCardWeek;
	public static string CardMonthPlaces(bool en) => en ? "THIS MONTH" : CompanyCardMonth;
	public static string CardBestKicker(bool en) => en ? "BEST DELIVERIES" : "SES MEILLEURES LIVRAISONS";

	// The card's closing line when the driver has no place to show.
	public static string CardNoPlaces(bool en) => en ? "Not in his category's top yet." : "Pas encore dans le top de sa catégorie.";

	public static string CompanyCardKicker(bool en) => en ? "COMPANY CARD" : "FICHE DE LA COMPAGNIE";
	public static string CompanyCardDrivers(bool en) => en ? "DRIVERS WITH A PUBLIC CARD" : "SES CAMIONNEURS AVEC UNE FICHE PUBLIQUE";
	public static string CompanyCardPrivate(bool en) => en
		? "No member of this company has a public card: sharing and accepting the driving-data update are both needed. Its card stays private."
		: "Cette compagnie n'a aucun camionneur avec une fiche publique : il faut partager et avoir accepté la mise à jour du partage de conduite. Sa fiche reste privée.";
	/// <summary>
	/// The label and text come from shared French and English constants, keeping this bool-based
	/// form in step with them.
	/// </summary>
	public static string HideFromWorstLabelFor(bool en) => en ? HideFromWorstLabelEn : HideFromWorstLabel;
	public static string HideFromWorstTextFor(bool en) => en ? HideFromWorstTextEn : HideFromWorstText;
	public static string CardDiscreetNotice(bool en) => en
		? "This driver keeps his card discreet: it shows only what his leaderboard line already shows."
		: "Ce camionneur garde sa fiche discrète : elle montre seulement ce que sa ligne du classement montre déjà.";

	/// <summary>The driver's standing in his best board: the ranking category's name and
	/// whether the board is verified</summary>
	public static string CardStandingLine(DriverStanding standing)
		=> $"{RankingCategoryName(standing.Category)} · {(standing.Verified ? "classement vérifié" : "classement non vérifié")}";

	public static string CardStandingLineEn(DriverStanding standing)
	{
		// A category that does not parse means the driver has no ranked board yet, and the English
		// line says so instead of naming an experience.
		var category = RankingCategory.Parse(standing.Category);
		var head = category is { } key
			? $"{ExperienceNameEn(key.Experience)} · {(key.NonSync ? "non-synchronised gearbox" : "synchronised gearbox")}"
			: "not ranked yet";
		return $"{head} · {(standing.Verified ? "verified board" : "unverified board")}";
	}

	/// <summary>
	/// Any experience not listed, including values added later, falls through to "Realistic".
	/// </summary>
	public static string ExperienceNameEn(Experience experience) => experience switch
	{
		Experience.Arcade => "Arcade",
		Experience.Normal => "Normal",
		Experience.Semi => "Semi-realistic",
		_ => "Realistic"
	};

	/// <summary>The badge row: his conduct marks (licence, logbook)</summary>
	public static string CardMarks(DriverStanding standing)
	{
		// The permit mark is always present: anything other than "suspended" counts as a licence
		// in good standing.
		var marks = new List<string>
		{
			standing.Permit == "suspended" ? PermitMark("suspended") + " permis suspendu (licence suspended)" : PermitMark("ok") + " permis en règle (licence held)"
		};
		// The logbook mark is added only for the three known colours; any other value leaves the
		// row with the permit mark alone.
		if (standing.Logbook == "green") marks.Add("📗 Logbook vert (green)");
		else if (standing.Logbook == "orange") marks.Add("📙 Logbook orange (orange)");
		else if (standing.Logbook == "red") marks.Add("📕 Logbook rouge (red)");
		// The marks are joined with a wide separator; with a single mark the row is that mark
		// alone.
		return string.Join("  ·  ", marks);
	}

	// A leaderboard board's name
	public static string PeriodBoardName(string board) => board switch
	{
		"distance" => "distance",
		"deliveries" => "livraisons",
		"on_time" => "livraisons à l’heure",
		"permit_kept" => "permis le mieux gardé",
		"clean" => "conduite propre",
		_ => board
	};

	/// <summary>One best delivery: "From → To, Cargo  ·  $N"</summary>
	public static string CardBestDeliveryLine(DriverBestDelivery delivery)
		=> $"{delivery.From} → {delivery.To}{(delivery.Cargo.Length > 0 ? $", {delivery.Cargo}" : string.Empty)}  ·  {FormatMoney(delivery.Revenue)}";

	/// <summary>The company's own facts under its name: founding date, members, the credited drivers</summary>
	public static string CompanyCardLine(CompanyCard card)
		=> string.Create(French, $"Fondée en {MonthAndYear(card.CreatedAt)}  ·  {card.Members} membre{Plural(card.Members)}, {card.Drivers.Count} avec une fiche publique");

	/// <summary>
	/// A null rate shows a dash rather than zero, so a company with no data is not read as earning
	/// nothing.
	/// </summary>
	public static string CompanyRevenuePerKm(double? perKm)
		=> perKm is { } value ? string.Create(French, $"{value:N2} $/km") : "—";

	/// <summary>
	/// Zero gets its own wording instead of "0 infraction".
	/// </summary>
	public static string CompanyOffences(int count) => count == 0
		? "aucune infraction"
		: string.Create(French, $"{count} infraction{Plural(count)}");

	/// <summary>The driver's role on the company card, followed by his ranking category's
	/// name when he has one.</summary>
	public static string CompanyCardDriverLine(CompanyCardDriver driver)
	{
		// Only the manager is singled out here; every other member, deputy included, is labelled
		// as a driver on the card.
		var role = driver.IsManager ? "LE PATRON" : "CAMIONNEUR";
		// A driver with no ranking category shows his role alone.
		return driver.Category is { } category ? $"{role}  ·  {RankingCategoryName(category)}" : role;
	}

	/// <summary>"1er", "2e", "3e"… (the backend already picked the rank, this only spells it out)</summary>
	public static string CardPlace(PeriodRank place) => RankOrdinal(place.Rank);

	/// <summary>
	/// French ordinals use "er" only for 1 and "e" for every other rank, written with the invariant
	/// culture so no separators appear.
	/// </summary>
	private static string RankOrdinal(int rank) => rank == 1 ? "1er" : string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{rank}e");

	// The pop-up's kicker, with the news date when there is one.
	public static string NewsPopupKicker(string? date) => date == null ? "NOUVELLE DU DORLAVAN" : $"NOUVELLE DU DORLAVAN  ·  {date.ToUpper(French)}";

	// A community event, told plainly (the local start, the clock stated).
	public static string EventWhen(CommunityEvent item)
	{
		var local = EventTimes.LocalStart(item);
		// French writes the first of the month as an ordinal ("1er") and every other day as a
		// plain number.
		var day = local.Day == 1 ? "1er" : local.Day.ToString(CultureInfo.InvariantCulture);
		// A time on the hour drops the minutes ("20 h"); any other time pads them to two digits
		// ("20 h 05").
		var time = local.Minute == 0
			? string.Create(CultureInfo.InvariantCulture, $"{local.Hour} h")
			: string.Create(CultureInfo.InvariantCulture, $"{local.Hour} h {local.Minute:00}");
		// Québec time is named in words; any other zone is shown by its raw identifier.
		var zone = EventTimes.IsQuebecTime(item.TimeZone) ? "heure du Québec" : item.TimeZone;
		// Days is indexed by DayOfWeek, which counts from Sunday as 0, and Months by month minus
		// one, so both tables must keep that order.
		return $"{Days[(int)local.DayOfWeek]} {day} {Months[local.Month - 1]} à {time} ({zone})";
	}

	// "C'est commencé", the close countdown, or the number of days away.
	public static string EventCountdown(CommunityEvent item, DateTimeOffset now)
	{
		// An event already under way is checked first, so a start time in the past never reaches
		// the countdown arithmetic below.
		if (EventTimes.IsUnderWay(item, now)) return "C'est commencé : on roule!";
		var away = item.Start - now;
		if (away < TimeSpan.FromMinutes(1)) return "Ça commence!";
		// Ceiling keeps the minute count from reading zero: 59.2 minutes away shows "Dans 60 min",
		// and anything under one minute was already caught above as "Ça commence!".
		if (away < TimeSpan.FromHours(1)) return string.Create(CultureInfo.InvariantCulture, $"Dans {(int)Math.Ceiling(away.TotalMinutes)} min");
		// Between one and 24 hours the whole hours come from TotalHours and the minutes from the
		// Minutes component, so 5 h 07 away reads "Dans 5 h 07" and an exact 3 hours reads "Dans 3
		// h".
		if (away < TimeSpan.FromHours(24)) return away.Minutes == 0
			? string.Create(CultureInfo.InvariantCulture, $"Dans {(int)away.TotalHours} h")
			: string.Create(CultureInfo.InvariantCulture, $"Dans {(int)away.TotalHours} h {away.Minutes:00}");
		// From 24 hours on, days are rounded half away from zero: 1.4 days gives 1 and reads
		// "Demain", while 1.5 days gives 2 and reads "Dans 2 jours".
		var days = (int)Math.Round(away.TotalDays, MidpointRounding.AwayFromZero);
		return days > 1 ? string.Create(CultureInfo.InvariantCulture, $"Dans {days} jours") : "Demain";
	}

	// The badge's one line (title and countdown).
	public static string EventChip(CommunityEvent item, DateTimeOffset now) => $"{item.Title} · {char.ToLowerInvariant(EventCountdown(item, now)[0])}{EventCountdown(item, now)[1..]}";

	// Which server the event runs on.
	public static string EventServer(string server) => "Sur le serveur " + server;

	// The company pages: whether a language code is English, and the role names.
	public static bool IsEnglish(string? language) => language?.StartsWith("en", StringComparison.OrdinalIgnoreCase) == true;
	/// <summary>
	/// The manager's French title matches the one used on company card driver lines, so the same
	/// person reads the same in both places.
	/// </summary>
	public static string CompanyRoleManager(bool en) => en ? "MANAGER" : "LE PATRON";
	public static string CompanyRoleDeputy(bool en) => en ? "DEPUTY" : "L'ADJOINT";
	public static string CompanyRoleDriver(bool en) => en ? "DRIVER" : "CAMIONNEUR";

	// The identity step: the company's colour and emblem.
	public static string CompanyIdentityKicker(bool en) => en ? "COLOUR AND EMBLEM" : "COULEUR ET EMBLÈME";
	public static string CompanyIdentityLead(bool en) => en
		? "Pick your company's colour and emblem: they show beside its name, on your page, in the list and on the podiums."
		: "Choisis la couleur et l'emblème de ta compagnie : ils paraissent à côté de son nom, sur ta page, dans la liste et sur les podiums.";

	/// <summary>The colour picker's label.</summary>
	public static string CompanyIdentityColours(bool en) => en ? "Colour" : "Couleur";

	/// <summary>The emblem picker's label.</summary>
	public static string CompanyIdentityEmblems(bool en) => en ? "Emblem" : "Emblème";
	/// <summary>
	/// The French save button reuses the staff convoy wording so every save button reads alike.
	/// </summary>
	public static string CompanyIdentitySave(bool en) => en ? "Save" : StaffConvoySave;
	public static string CompanyIdentitySaved(bool en) => en ? "Colour and emblem saved." : "Couleur et emblème enregistrés.";

	/// <summary>The manager's page: who drives with him.</summary>
	public static string CompanyManagerLead(bool en) => en
		? "You are the manager: you pick who drives with you."
		: "C'est toi le patron : tu choisis qui roule avec toi.";

	/// <summary>The manager's view of his deputy: what the deputy may do and what stays his</summary>
	public static string CompanyDeputyLead(bool en) => en
		? "Your deputy helps you: he invites, answers requests and may remove a driver. Only you name the deputy, pick the colour, hand over the company or disband it."
		: "Ton adjoint t'aide : il invite, répond aux demandes et peut retirer un camionneur. Toi seul nommes l'adjoint, choisis la couleur, cèdes la direction ou dissous la compagnie.";

	/// <summary>The deputy's own page: what he may do</summary>
	public static string CompanyDeputyYou(bool en) => en
		? "You are the deputy: you invite, answer requests and may remove a driver."
		: "Tu es l'adjoint : tu invites, tu réponds aux demandes et tu peux retirer un camionneur.";

	/// <summary>The deputy controls</summary>
	public static string CompanyMakeDeputy(bool en) => en ? "Make deputy" : "Nommer adjoint";
	/// <summary>
	/// Removing the deputy returns him to the driver role, matching the wording of
	/// CompanyDeputyRemoved below.
	/// </summary>
	public static string CompanyRemoveDeputy(bool en) => en ? "Remove deputy" : "Retirer adjoint";

	/// <summary>After the change, said plainly</summary>
	public static string CompanyDeputyNamed(string name, bool en) => en
		? $"{name} is now your deputy."
		: $"{name} est maintenant ton adjoint.";
	public static string CompanyDeputyRemoved(string name, bool en) => en
		? $"{name} is a driver again."
		: $"{name} redevient camionneur.";

	/// <summary>The rename page: the staff removed the company's name and a new one is required</summary>
	public static string CompanyRenameKicker(bool en) => en ? "NEW NAME REQUIRED" : "NOUVEAU NOM DEMANDÉ";
	public static string CompanyRenameManager(bool en) => en
		? "The staff removed your company's name because it did not follow the rules. Pick a new one (and a tag): until then it shows under a neutral name everywhere."
		: "Le staff a retiré le nom de ta compagnie : il ne respectait pas les règles. Choisis-en un nouveau (et un sigle) : en attendant, elle paraît sous un nom neutre partout.";
	public static string CompanyRenameMember(bool en) => en
		? "The staff removed the company's name: the manager must pick a new one. Until then it shows under a neutral name."
		: "Le staff a retiré le nom de la compagnie : le patron doit en choisir un nouveau. En attendant, elle paraît sous un nom neutre.";
	public static string CompanyRenameNameKicker(bool en) => en ? "COMPANY NAME" : "NOM DE LA COMPAGNIE";
	public static string CompanyRenameTagKicker(bool en) => en ? "TAG" : "SIGLE";
	public static string CompanyRenameButton(bool en) => en ? "Rename" : "Changer le nom";
	public static string CompanyRenamed(bool en) => en ? "New name saved." : "Nouveau nom enregistré.";

	/// <summary>The companies page: the season's boards and their onscreen titles
	/// (one per backend key).</summary>
	public static string SeasonCompaniesKicker(bool en) => en ? "THE SEASON'S COMPANIES" : "LES COMPAGNIES DE LA SAISON";
	public static string SeasonCompaniesNote(bool en) => en
		? "A delivery counts for the driver's company at delivery time. Only drivers who accepted public cards and did not pick a discreet card are added up."
		: "Les livraisons comptent pour la compagnie du camionneur au moment de la livraison. Seuls les camionneurs qui ont accepté les fiches publiques et qui n'ont pas choisi une fiche discrète sont additionnés.";
	public static string SeasonCompanyDisbanded(bool en) => en ? "(disbanded)" : "(dissoute)";
	/// <summary>
	/// An unknown list key is shown as it stands, so a board added on the backend still gets a
	/// title.
	/// </summary>
	public static string SeasonCompanyListTitle(string list, bool en) => list switch
	{
		"best_habits" => en ? "Best habits" : "Les meilleures habitudes",
		"top_earners" => en ? "Top earners" : "Les plus gros revenus",
		"top_distance" => en ? "Longest distances" : "Les plus longues distances",
		_ => list
	};

	/// <summary>One board line for a company: its rank, name and tag, its score under the
	/// board, its members, in the driver's own words</summary>
	public static string SeasonCompanyLine(string list, SeasonCompanyLine line, bool en)
	{
		// The whole line is formatted in the reader's culture, so group and decimal separators
		// follow the chosen language.
		var culture = en ? English : French;
		var km = en
			? string.Create(culture, $"{line.DistanceKm:N0} km")
			: FormatKm(line.DistanceKm);
		var score = list switch
		{
			"best_habits" => en
				? string.Create(culture, $"{line.OffencesPer1000Km:0.##} offence{(line.OffencesPer1000Km != 1 ? "s" : string.Empty)} per 1,000 km · {km}")
				: string.Create(culture, $"{line.OffencesPer1000Km:0.##} infraction{(line.OffencesPer1000Km >= 2 ? "s" : string.Empty)} aux 1 000 km · {km}"),
			"top_earners" => en ? string.Create(culture, $"${line.Revenue:N0}") : FormatMoney(line.Revenue),
			_ => km
		};
		// Members follows the same split rule: English plural for anything other than 1, French
		// plural from 2 up.
		var members = en
			? $"{line.Members} driver{(line.Members != 1 ? "s" : string.Empty)}"
			: $"{line.Members} camionneur{(line.Members >= 2 ? "s" : string.Empty)}";
		// A disbanded company keeps its place on the board and only gains a marker after its tag.
		return string.Create(culture, $"{line.Place}. {line.Name} [{line.Tag}]{(line.Disbanded ? $" {SeasonCompanyDisbanded(en)}" : string.Empty)} — {score} · {members}");
	}

	/// <summary>A choice's name (colour or emblem) in the driver's language</summary>
	public static string CompanyChoiceName(string fr, string en, bool english) => english ? en : fr;

	/// <summary>The company endpoints' refusals: each reason code the backend writes for
	/// them, turned into wording a driver can act on. Null when the code is none of these,
	/// the caller's generic wording still applies.</summary>
	public static string? CompanyRefusal(string code, bool en) => code switch
	{
		"reserved_name" => en ? "This name is reserved (staff or Overdrive words): pick another one." : "Ce nom est réservé (mots du staff ou d'Overdrive) : choisis-en un autre.",
		"reserved_tag" => en ? "This tag is reserved (staff or Overdrive words): pick another one." : "Ce sigle est réservé (mots du staff ou d'Overdrive) : choisis-en un autre.",
		"too_many_deputies" => en ? "The company already has its deputy: remove him first." : "La compagnie a déjà son adjoint : retire-le d'abord.",
		"rename_not_required" => en ? "The name changes only when the staff asks for it." : "Le nom se change seulement quand le staff le demande.",
		"invalid_colour" or "invalid_emblem" => en ? "This choice is not in the list: reopen the launcher and try again." : "Ce choix n'est pas dans la liste : rouvre le lanceur et réessaie.",
		"invalid_role" => en ? "This role does not exist." : "Ce rôle n'existe pas.",
		_ => null
	};

	/// <summary>The staff launcher's Companies section: its lead, its empty and loading
	/// states, its two enforcement buttons and one company's row</summary>
	public static string StaffSectionCompanies(bool en) => en ? "Companies" : "Compagnies";
	/// <summary>
	/// The neutral-name example here must match the name the backend actually gives a renamed
	/// company, in both languages.
	/// </summary>
	public static string StaffCompaniesLead(bool en) => en
		? "The community's companies. « Require a new name » takes a company's name away at once when it breaks the rules: the company shows a neutral name (« Compagnie n° 12 »), the old name can never be taken again and its manager picks a new one in his launcher. A reason is required; the staff's journal keeps it."
		: "Les compagnies de la communauté. « Exiger un nouveau nom » retire tout de suite le nom d'une compagnie qui ne respecte pas les règles : elle paraît sous un nom neutre (« Compagnie n° 12 »), l'ancien nom est bloqué pour toujours et son patron en choisit un nouveau dans son lanceur. Une raison est demandée; le journal du staff la garde.";
	public static string StaffCompaniesEmpty(bool en) => en ? "No company yet." : "Aucune compagnie pour l'instant.";
	public static string StaffCompaniesLoading(bool en) => en ? "Reading the companies…" : "Lecture des compagnies…";
	public static string StaffCompanyRename(bool en) => en ? "Require a new name" : "Exiger un nouveau nom";
	public static string StaffCompanyRenameWithTag(bool en) => en ? "New name and tag" : "Nouveau nom et sigle";
	/// <summary>
	/// The invariant culture keeps the member counts free of separators; only the trailing noun
	/// changes with the language.
	/// </summary>
	public static string StaffCompanyLine(CompanySummary company, bool en)
	{
		var culture = CultureInfo.InvariantCulture;
		// The count is shown against the maximum, as "4 / 10 drivers".
		return string.Create(culture, $"{company.Name} [{company.Tag}]  ·  {company.Members} / {company.MaxMembers} ") + (en ? "drivers" : "camionneurs");
	}

	/// <summary>What requiring a new name does, in the staff's confirm column.</summary>
	public static string StaffCompanyRenameEffect(string name, bool withTag, bool en) => (withTag, en) switch
	{
		(true, true) => $"{name} loses its name and its tag at once: it shows under a neutral name, the old name and tag can never be taken again and its manager picks new ones in his launcher.",
		(false, true) => $"{name} loses its name at once: it shows under a neutral name, the old name can never be taken again and its manager picks a new one in his launcher.",
		(true, false) => $"{name} perd tout de suite son nom et son sigle : elle paraît sous un nom neutre, l'ancien nom et l'ancien sigle sont bloqués pour toujours et son patron en choisit de nouveaux dans son lanceur.",
		(false, false) => $"{name} perd tout de suite son nom : elle paraît sous un nom neutre, l'ancien nom est bloqué pour toujours et son patron en choisit un nouveau dans son lanceur.",
	};

	public static string StaffCompanyRenameReasonLabel(bool en) => en
		? "Reason, for the staff's journal (required)"
		: "Raison, pour le journal du staff (obligatoire)";

	public static string StaffCompanyRenameQuestion(string name, bool withTag, bool en)
	{
		var label = withTag ? StaffCompanyRenameWithTag(en) : StaffCompanyRename(en);
		return en ? $"Confirm « {label} » for {name}?" : $"Confirmer « {label} » pour {name}?";
	}

	public static string StaffCompanyRenameDone(string name, bool en) => en
		? $"{name} must change its name: its manager picks a new one in his launcher."
		: $"{name} doit changer de nom : son patron en choisit un nouveau dans son lanceur.";

	/// <summary>A refused rename requirement; codes this section does not know read as the staff's
	/// usual refusal.</summary>
	public static string StaffCompanyRenameRefusal(string? code, HttpStatusCode? status, bool en) => code switch
	{
		"company_not_found" => en ? "This company no longer exists." : "Cette compagnie n'existe plus.",
		_ => en
			? "The server refused (" + (code ?? (status is { } s ? ((int)s).ToString(CultureInfo.InvariantCulture) : "no reason")) + ")."
			: StaffRefusal(code, status),
	};
}
