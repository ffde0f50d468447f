using EvsaNex.Core.Game;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;
using EvsaNex.Core.Telemetry;

namespace EvsaNex.Core.Checks;

/// <summary>
/// Runs every check against the real machine. Repairs are offered as a <see cref="FixAction"/>.
/// </summary>
public sealed class CheckRunner(
    ConfigCfgService config,
    ModFileChecker modFiles,
    // The Logbook plugin shipped beside the launcher, for the plugin check.
    byte[]? plugin = null
)
{
    public async Task<IReadOnlyList<CheckItem>> RunAsync(
        LauncherEnvironment environment,
        CommunityManifest manifest,
        CancellationToken cancellation,
        IReadOnlyList<PendingProfileChange>? pending = null,
        ModOrderSettings? modOrder = null,
        bool alignsAtDeparture = false,
        IReadOnlyList<string>? declinedMods = null)
    {
        List<CheckItem> items =
        [
            CheckInstall(environment),
            CheckVersion(environment, manifest.Game),
            CheckConvoySize(environment, manifest.Game)
        ];

        // A weather setting left behind in the last played profile is handed back before the
        // convoy settings are compared.
        ReleaseWinterWeather(environment);

        // The wanted settings are built after ReleaseWinterWeather has run, so a weather value
        // handed back to the game is not reported as a difference.
        CheckItem? convoy = CheckConvoySettings(
            environment,
            WinterWeather.Apply(manifest.Game.Sync, environment.ModFolder),
            pending ?? [],
            alignsAtDeparture
        );
        if (convoy is not null) items.Add(convoy);

        // Always listed: it only tells the driver where the setting lives.
        items.Add(CheckOnlineBillboards());

        // A frame-rate lock remembered in config.cfg. Only warns once something is actually locked.
        items.Add(CheckLockedFps(environment));

        // OfType drops the null results, so checks with nothing to report add no line at all.
        items.AddRange(new[]
        {
            // Upscaling mods, and Snowy Moon set up under DirectX 12.
            CheckUpscaling(environment),

            // DirectX 12, listed only when it is on.
            CheckRenderer(environment),

            // Stale copies of older tools in the mod folder, with a one-click move aside.
            CheckStrayMods(environment, manifest),

            // Retired Workshop items the driver is still subscribed to.
            CheckRetiredWorkshop(environment, manifest)
        }.OfType<CheckItem>());

        foreach (ModEntry mod in manifest.Mods.Where(mod => mod.Source == ModSource.Direct))
        {
            // Only a mod with an install condition is measured against its partner; every other
            // mod gets no condition.
            InstallConditionResult? condition = mod.InstallWhen is null
                ? null
                : InstallCondition.Evaluate(
                    manifest,
                    mod,
                    environment.Ats?.LibraryPath,
                    modOrder?.Last
                );

            items.Add(await CheckDirectModAsync(
                environment,
                mod,
                cancellation,
                declinedMods,
                condition
            ).ConfigureAwait(false));
        }

        // The load order read from the game after the last session.
        if (modOrder is not null)
        {
            items.Add(CheckModOrder(manifest, modOrder.Last));
        }

        // Both the plugin and save format checks appear only when a plugin was shipped with the
        // launcher; without it neither line is listed.
        if (plugin is not null)
        {
            items.Add(CheckPlugin(environment, plugin));

            // The Logbook reads save files, which it can only do when the game writes them as text.
            items.Add(CheckSaveFormat(environment));
        }

        return items;
    }

    /// <summary>
    /// Whether the driver's mod load order matches what the community agreed on. Findings are
    /// shown with a help action that explains how to correct the order in the game.
    /// </summary>
    /// <param name="manifest">
    /// The orders the community agreed on, which the driver's list is measured against.
    /// </param>
    public static CheckItem CheckModOrder(
        CommunityManifest manifest,
        ModOrderReading? reading
    )
    {
        const string id = "game.modorder";
        const string title = "Ordre des mods";

        // No reading yet: the order is read from the game's log after the next session.
        if (reading is null)
        {
            return new(
                id,
                title,
                CheckStatus.Info,
                "Vérifié après ta prochaine partie : le lanceur lit l'ordre des mods dans le "
                    + "journal du jeu, une fois le jeu fermé. Il ne touche jamais à ton profil.",
                false
            );
        }

        IReadOnlyList<ModOrderFinding> findings = ModOrderRules.Evaluate(manifest, reading.Mods);

        // The worst finding decides the status; no finding at all is Ok.
        CheckStatus status = ModOrderRules.Worst(findings) switch
        {
            ModOrderSeverity.Danger => CheckStatus.Fail,
            ModOrderSeverity.Warning => CheckStatus.Warning,
            null => CheckStatus.Ok,
            _ => CheckStatus.Info
        };

        // Only a non-Ok status carries the help action; a good order has nothing to correct.
        return status == CheckStatus.Ok
            ? new(
                id,
                title,
                status,
                Messages.ModOrderGood(reading),
                false
            )
            : new(
                id,
                title,
                status,
                Messages.ModOrderDetail(reading, findings),
                false,
                new FixAction.ShowModOrderHelp("Comment corriger")
            );
    }

    /// <summary>The Logbook plugin in the game folder, next to whatever other telemetry plugins are there.</summary>
    public static CheckItem CheckPlugin(LauncherEnvironment environment, byte[] plugin)
    {
        const string id = "journal.plugin";
        const string title = "Logbook (plugin de télémétrie)";

        PluginCheck check = PluginInstaller.Check(environment.Ats?.InstallPath, plugin);
        if (check.State == PluginState.GameMissing)
        {
            return new(
                id,
                title,
                CheckStatus.Info,
                "Installe d'abord le jeu : le plugin se place dans son dossier.",
                false
            );
        }

        // Any state other than GameMissing implies an install path was passed in, so Ats is taken
        // as present here.
        string target = environment.Ats!.InstallPath;

        // An installed plugin is Ok but still offers removal; every state that is neither
        // installed nor outdated is treated as absent and offered for install.
        return check.State switch
        {
            PluginState.Installed => new(
                id,
                title,
                CheckStatus.Ok,
                Messages.PluginPresent(check.OtherPlugins),
                false,
                new FixAction.RemovePlugin("Retirer", target)
            ),

            PluginState.Outdated => new(
                id,
                title,
                CheckStatus.Warning,
                "Une version plus récente du plugin vient avec ce lanceur.",
                false,
                new FixAction.InstallPlugin("Mettre à jour", target)
            ),

            _ => new(
                id,
                title,
                CheckStatus.Info,
                check.OtherPlugins.Count == 0
                    ? "Facultatif. Un petit fichier du SDK officiel de SCS que le jeu charge lui-même : "
                        + "c'est lui qui lit tes trajets. Les mods du Workshop, eux, ne lisent rien."
                    : Messages.PluginAbsentWithOthers(check.OtherPlugins),
                false,
                new FixAction.InstallPlugin("Installer", target)
            )
        };
    }

    /// <summary>
    /// Whether the game writes its saves as text, which the Logbook needs to read the driver's finances.
    /// </summary>
    public static CheckItem CheckSaveFormat(LauncherEnvironment environment)
    {
        const string id = "journal.saves";
        const string title = "Compte en banque réel (sauvegardes lisibles)";

        if (environment.ConfigPath is null || !File.Exists(environment.ConfigPath))
        {
            return new(
                id,
                title,
                CheckStatus.Info,
                "config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis revérifie.",
                false
            );
        }

        // Only the exact string "2" counts as text saves; a missing or differently written value
        // falls to the optional branch.
        bool textSaves =
            ConfigCfgService.ReadValue(environment.ConfigPath, "g_save_format") == "2";

        return textSaves
            ? new(
                id,
                title,
                CheckStatus.Ok,
                "Le jeu écrit ses sauvegardes en texte. Le Logbook lit alors dans ta "
                    + "sauvegarde, sans jamais rien y écrire : ton solde, tes prêts (ce "
                    + "qui reste, le montant emprunté, le taux, la durée), le nombre de "
                    + "tes camions et de tes remorques, tes garages et tes chauffeurs "
                    + "engagés (leur ville, ce qu'ils rapportent, leur salaire, "
                    + "l'entretien et le carburant). "
                    + "Tout reste sur ce PC.",
                false
            )
            : new(
                id,
                title,
                CheckStatus.Info,
                "Facultatif. Pour ton vrai solde, ton bilan, tes prêts et tes chauffeurs, "
                    + "le jeu doit écrire ses sauvegardes en texte (g_save_format 2) : les "
                    + "sauvegardes automatiques deviennent un peu plus lentes. "
                    + "Le Logbook lit alors dans ta sauvegarde, sans jamais rien y écrire : "
                    + "ton solde, tes prêts (ce qui reste, le montant emprunté, le taux, "
                    + "la durée), le nombre de tes camions et de tes remorques, tes "
                    + "garages et tes chauffeurs engagés (leur ville, ce qu'ils "
                    + "rapportent, leur salaire, l'entretien et le carburant). "
                    + "Tout reste sur ce PC.",
                false,
                new FixAction.SetSaveFormat("Activer", environment.ConfigPath)
            );
    }

    /// <summary>
    /// Tells the driver where the game setting for community billboards lives. It is kept in the
    /// driver's own game profile, so the launcher neither reads nor changes it.
    /// </summary>
    public static CheckItem CheckOnlineBillboards() => new(
        "config.billboards",
        "Affiches de la communauté",
        CheckStatus.Info,
        "Pour voir les affiches de la communauté sur les panneaux du jeu, décoche "
            + "« Panneaux dynamiques » dans le jeu : Paramètres › En ligne (en anglais : Options › "
            + "Online › Dynamic billboards). Ce réglage est gardé dans ton profil de jeu : "
            + "le lanceur ne le lit pas et ne le change pas.",
        false
    );

    /// <summary>
    /// A frame-rate lock remembered in <c>config.cfg</c>. Warns whenever the value is set and is not zero.
    /// </summary>
    public static CheckItem CheckLockedFps(LauncherEnvironment environment)
    {
        const string id = "config.lockedfps";
        const string title = "Images par seconde verrouillées";

        if (environment.ConfigPath is null || !File.Exists(environment.ConfigPath))
        {
            return new(
                id,
                title,
                CheckStatus.Info,
                "config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis revérifie.",
                false
            );
        }

        string? cap = ConfigCfgService.ReadValue(environment.ConfigPath, "t_locked_fps");
        // A missing value counts as unlocked. Any value that is not a number equal to zero warns,
        // so "0.0" passes but text that cannot be parsed warns; for example "60" warns and "0"
        // does not.
        if (
            cap is not null
            && !(double.TryParse(cap, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double value) && value == 0))
        {
            return new(
                id,
                title,
                CheckStatus.Warning,
                Messages.LockedFpsLocked(cap),
                false,
                new FixAction.UnlockFps("Corriger", environment.ConfigPath)
            );
        }

        return new(
            id,
            title,
            CheckStatus.Ok,
            "Le jeu n'est pas verrouillé à un nombre d'images par seconde : les autres camions "
                + "du dorlavan roulent en douceur.",
            false
        );
    }

    /// <summary>
    /// Null when nothing is installed, so a PC without either has no line at all and the
    /// check keeps reading only about what matters to that driver.
    /// </summary>
    public static CheckItem? CheckUpscaling(LauncherEnvironment environment)
    {
        const string id = "game.upscaling";
        const string title = "Mise à l'échelle détectée";

        UpscalingInstall install = UpscalingInstall.Detect(environment.Ats?.InstallPath);
        if (!install.Any)
        {
            return null;
        }

        // Snowy Moon is DirectX 11 only; under DirectX 12 it simply does nothing. Only a driver on DX12 is corrected.
        if (install.HasSnowyMoon)
        {
            string? configPath = environment.ConfigPath;
            if (
                configPath is not null
                && RendererService.Current(configPath) == Renderer.DirectX12
            )
            {
                return new(
                    id,
                    title,
                    CheckStatus.Warning,
                    "Snowy Moon est installé mais le jeu est réglé en DirectX 12 : Snowy Moon ne marche "
                        + "qu'en DirectX 11. Reviens à DirectX 11.",
                    false,
                    new FixAction.RestoreDirectX11("Revenir à DirectX 11", configPath)
                );
            }
        }

        return new(
            id,
            title,
            CheckStatus.Info,
            Messages.UpscalingCheckFound(install),
            false
        );
    }

    /// <summary>
    /// Listed only when the game is set to DirectX 12 and the upscaling check does not already cover it.
    /// </summary>
    public static CheckItem? CheckRenderer(LauncherEnvironment environment)
    {
        string? configPath = environment.ConfigPath;
        // With Snowy Moon present this returns null even on DirectX 12, so the same fix is never
        // offered by two lines.
        if (
            configPath is null
            || RendererService.Current(configPath) != Renderer.DirectX12
            || UpscalingInstall.Detect(environment.Ats?.InstallPath).HasSnowyMoon
        )
        {
            // With Snowy Moon installed, the upscaling check already names DirectX 12 and offers
            // the same way back.
            return null;
        }

        return new(
            Id: "config.renderer",
            Title: "DirectX 12 expérimental",
            Status: CheckStatus.Info,
            Detail:
                "Le jeu est réglé en DirectX 12, que SCS ne supporte pas encore. "
                    + "Si quelque chose cloche, reviens à DirectX 11.",
            IsRequired: false,
            Fix: new FixAction.RestoreDirectX11("Revenir à DirectX 11", configPath)
        );
    }

    /// <summary>
    /// Stale copies of older tools left in the mod folder, offered to be moved aside.
    /// </summary>
    public static CheckItem? CheckStrayMods(LauncherEnvironment environment, CommunityManifest manifest)
    {
        string? modFolder = environment.ModFolder;
        IReadOnlyList<string>? stray = modFolder is null
            ? null
            : StrayModFiles.Find(modFolder, manifest);
        // A folder with no stray files returns null, not an Ok line.
        if (stray is null || stray.Count == 0)
        {
            return null;
        }

        return new(
            Id: "mods.stray",
            Title: "Vieilles copies d'Overdrive dans le dossier mod",
            Status: CheckStatus.Warning,
            Detail: Messages.StrayModsFound(stray, StrayModFiles.AsideRootFor(modFolder!)),
            IsRequired: false,
            Fix: new FixAction.MoveStrayMods(
                "Mettre de côté",
                modFolder!,
                stray
            )
        );
    }

    /// <summary>Retired Workshop mods the driver is still subscribed to.</summary>
    public static CheckItem? CheckRetiredWorkshop(
        LauncherEnvironment environment,
        CommunityManifest manifest
    )
    {
        AtsInstall? ats = environment.Ats;
        // No game or no retired items means nothing to look up; a retired mod counts as subscribed
        // while its Workshop content folder exists.
        if (ats is null || manifest.RetiredWorkshop.Count == 0)
        {
            return null;
        }

        List<RetiredWorkshopMod> subscribed = manifest
            .RetiredWorkshop.Where(item =>
                Directory.Exists(Path.Combine(ats.WorkshopContentPath, item.WorkshopId))
            )
            .ToList();
        if (subscribed.Count == 0)
        {
            return null;
        }

        return new(
            Id: "workshop.retired",
            Title: "Vieux mods du Workshop",
            Status: CheckStatus.Warning,
            Detail: Messages.RetiredWorkshopFound(subscribed),
            IsRequired: false,
            Fix: new FixAction.OpenUri(
                "Ouvrir mes abonnements",
                AtsConstants.WorkshopSubscriptionsUri
            )
        );
    }

    public static CheckItem CheckInstall(LauncherEnvironment environment)
    {
        const string id = "game.installed";
        const string title = "American Truck Simulator installé";

        // The checks run from the widest cause down: no Steam, then no game, then an unfinished
        // install, so the driver sees the first thing to do.
        if (environment.SteamPath is null)
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                "Steam est introuvable sur ce PC. Le jeu doit provenir de Steam.",
                true,
                new FixAction.OpenUri("Obtenir Steam", "https://store.steampowered.com/about/")
            );
        }

        if (environment.Ats is null)
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                "Le jeu est introuvable dans tes bibliothèques Steam.",
                true,
                new FixAction.OpenUri("Installer", AtsConstants.InstallGameUri)
            );
        }

        if (!environment.Ats.IsFullyInstalled)
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                "Steam n'a pas fini d'installer ou de mettre à jour le jeu.",
                true,
                new FixAction.OpenUri("Ouvrir Steam", AtsConstants.GameLibraryPageUri)
            );
        }

        return new(id, title, CheckStatus.Ok, environment.Ats.InstallPath, true);
    }

    public static CheckItem CheckVersion(LauncherEnvironment environment, GameRequirements game)
    {
        const string id = "game.version";
        string title = Messages.CheckVersionTitle(game.RequiredVersion);

        FixAction.OpenUri fix = new("Ouvrir Steam", AtsConstants.GameLibraryPageUri);

        // Without a game there is nothing to update through Steam, so no fix is attached.
        if (environment.Ats is null)
        {
            return new(id, title, CheckStatus.Fail, "Installe d'abord le jeu.", true);
        }

        if (environment.Ats.Version is null)
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                "Impossible de lire la version du jeu installé.",
                true,
                fix
            );
        }

        if (!GameVersion.Satisfies(environment.Ats.Version, game.RequiredVersion))
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                Messages.VersionMismatch(environment.Ats.Version, game.RequiredVersion),
                true,
                fix
            );
        }

        return new(
            id,
            title,
            CheckStatus.Ok,
            Messages.VersionInstalled(environment.Ats.Version, environment.Ats.BuildId, game.RequiredVersion),
            true
        );
    }

    public CheckItem CheckConvoySize(LauncherEnvironment environment, GameRequirements game)
    {
        const string id = "config.convoy";
        string title = Messages.CheckConvoyTitle(game.MaxConvoySize);

        // A null config path means the Documents folder was not found; a missing file inside it is
        // ConfigMissing below.
        if (environment.ConfigPath is null)
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                "Le dossier Documents de Windows est introuvable.",
                true
            );
        }

        ConvoySizeCheck check = config.CheckConvoySize(
            environment.ConfigPath,
            game.MaxConvoySize
        );

        FixAction.SetConvoySize fix = new(
            "Corriger",
            environment.ConfigPath,
            game.MaxConvoySize
        );

        // Any other state means a value is present but differs; "?" stands in when the current
        // value could not be read.
        return check.State switch
        {
            ConvoySizeState.Ok => new(
                id,
                title,
                CheckStatus.Ok,
                "config.cfg est prêt pour les gros convois.",
                true
            ),

            ConvoySizeState.ConfigMissing => new(
                id,
                title,
                CheckStatus.Fail,
                "config.cfg n'existe pas encore. Lance le jeu une fois, quitte-le, puis revérifie.",
                true
            ),

            ConvoySizeState.NotSet => new(
                id,
                title,
                CheckStatus.Fail,
                "Le réglage g_max_convoy_size est absent de config.cfg.",
                true,
                fix
            ),

            _ => new(
                id,
                title,
                CheckStatus.Fail,
                Messages.ConvoyDifferent(check.CurrentValue ?? "?"),
                true,
                fix
            ),
        };
    }

    // ---- Convoy settings ----------------------------------------------------------------

    /// <summary>
    /// Hands a weather setting left in the last played profile back to the game, unless the winter
    /// weather mod is installed. Files that are busy or locked are left for the next check.
    /// </summary>
    private void ReleaseWinterWeather(LauncherEnvironment environment)
    {
        // With the winter weather mod installed the weather value belongs to the mod, so nothing
        // is handed back.
        if (WinterWeather.IsInstalled(environment.ModFolder))
        {
            return; // the mod is what sets the weather
        }

        AtsProfile? profile = environment.LastPlayedProfile;
        if (profile is null || environment.AtsDocumentsPath is null)
        {
            return;
        }

        // Only a running game, I/O errors and denied access are caught; any other exception still
        // reaches the caller.
        try
        {
            new ConvoySyncService(config).ReleaseWinterWeather(
                DrivingConfigFiles.For(profile, environment.AtsDocumentsPath)
            );
        }
        catch (Exception exception) when (
            exception is GameRunningException
                or System.IO.IOException
                or UnauthorizedAccessException
        )
        {
            // SCS is rewriting its files. The next checkup will do it.
        }
    }

    /// <summary>
    /// Whether the settings the convoy agreed on are in effect in the last played profile.
    /// Differences already waiting for the next game start read as pending, not as something to align.
    /// </summary>
    public CheckItem? CheckConvoySettings(
        LauncherEnvironment environment,
        IReadOnlyList<ConvoySetting> wanted,
        IReadOnlyList<PendingProfileChange> pending,
        bool alignsAtDeparture = false
    )
    {
        const string id = "sync.convoy";
        const string title = "Réglages du dorlavan";

        // A manifest with no convoy settings produces no line at all.
        if (wanted.Count == 0)
        {
            // The manifest asks for no setting.
            return null;
        }

        AtsProfile? profile = environment.LastPlayedProfile;
        if (profile is null || environment.AtsDocumentsPath is null)
        {
            return new(
                id,
                title,
                CheckStatus.Info,
                "Aucun profil trouvé : la vérification se fera quand tu auras joué une fois.",
                false
            );
        }

        DrivingConfigFiles files = DrivingConfigFiles.For(
            profile,
            environment.AtsDocumentsPath
        );

        IReadOnlyList<ConvoyMismatch> mismatches = ConvoySync.Mismatches(wanted, files);

        // With no mismatch, the restore action is offered only when a kept copy of the driver's
        // own values exists, so there is never a restore with nothing to put back.
        if (mismatches.Count == 0)
        {
            // Settings match; a kept copy of the driver's own values can be put back.
            ConvoySyncService service = new(config);
            return new(
                id,
                title,
                CheckStatus.Ok,
                Messages.ConvoySyncOk(wanted),
                false,
                service.HasKeptCopy(files)
                    ? new FixAction.RestoreConvoySettings("Remettre mes réglages", files.ProfileConfig)
                    : null
            );
        }

        // Changes already queued for this profile take effect at the next game start.
        IReadOnlyList<ConvoySetting> waiting = pending
            .FirstOrDefault(change =>
                string.Equals(change.ProfileConfig, files.ProfileConfig, StringComparison.OrdinalIgnoreCase)
            )?.Convoy ?? [];

        // Every mismatch must already be queued with the same cvar, file and value; a single
        // difference not covered by the queue turns the finding back into something to align.
        if (!mismatches.All(mismatch => waiting.Any(setting =>
            setting.Cvar == mismatch.Setting.Cvar
                && setting.File == mismatch.Setting.File
                && ConfigCfgEditor.SameValue(setting.Value, mismatch.Setting.Value)))
        )
        {
            return new(
                id,
                title,
                CheckStatus.Warning,
                Messages.ConvoySyncDifferent(mismatches, profile.Name, alignsAtDeparture),
                false,
                new FixAction.AlignConvoySettings(
                    "Aligner sur le serveur",
                    files.ProfileConfig
                )
            );
        }

        // All differences are already queued, so no fix is offered; pressing align again would
        // only queue the same values twice.
        return new(
            id,
            title,
            CheckStatus.Warning,
            Messages.ConvoySyncPending(profile.Name),
            false
        );
    }

    /// <summary>
    /// A mod shipped by download: present, missing or different.
    /// <para>
    /// A default mod the driver turned off, or whose install condition is not met, is reported as
    /// information rather than a failure, and is not downloaded back.
    /// </para>
    /// </summary>
    public async Task<CheckItem> CheckDirectModAsync(
        LauncherEnvironment environment,
        ModEntry mod,
        CancellationToken cancellation,
        IReadOnlyList<string>? declinedMods = null,
        InstallConditionResult? condition = null
    )
    {
        string id = "mod.direct." + mod.FileName;
        string title = Messages.ModTitle(mod);
        bool wanted = mod.IsWantedBy(declinedMods, condition);

        // A declined optional mod is off on purpose, so it is reported but not installed back.
        if (mod.InstallByDefault && !mod.Required && !wanted)
        {
            // Whether the file is still in the mod folder.
            bool wasInstalled = environment.ModFolder is not null
                && mod.FileName is not null
                && ModPaths.IsSafeFileName(mod.FileName)
                && File.Exists(ModPaths.ResolveTarget(environment.ModFolder, mod.FileName));

            // An unmet install condition is told apart from a mod the driver declined.
            string detail = mod.IsWantedBy(declinedMods) && mod.InstallWhen is not null
                ? Messages.ModConditionNotMet(mod, condition ?? new(InstallConditionState.PartnerAbsent, string.Empty), wasInstalled)
                : wasInstalled
                    ? Messages.ModTurnedOffPending(mod)
                    : Messages.ModTurnedOff(mod);

            return new(id, title, CheckStatus.Info, detail, false);
        }

        // The required flag follows wanted, so a mod the driver does not want never blocks even
        // when the folder cannot be found.
        if (environment.ModFolder is null)
        {
            return new(
                id,
                title,
                CheckStatus.Fail,
                "Le dossier Documents de Windows est introuvable.",
                wanted
            );
        }

        ModFileState state = await modFiles.CheckAsync(
            mod,
            environment.ModFolder,
            cancellation
        ).ConfigureAwait(false);

        if (state == ModFileState.Ok)
        {
            return new(
                id,
                title,
                CheckStatus.Ok,
                mod.InstallWhen is null
                    ? Messages.ModOk(mod)
                    : Messages.ModConditionOk(mod, condition),
                wanted
            );
        }

        bool missing = state == ModFileState.Missing;
        // A missing file is a fresh download and a differing file is an update; only the update
        // flag later makes ModUpdateIn offer a download set.
        FixAction.DownloadMod fix = new(
            missing ? "Télécharger" : "Corriger",
            mod,
            environment.ModFolder,
            IsUpdate: !missing
        );

        return new(
            id,
            title,
            wanted || !missing ? CheckStatus.Fail : CheckStatus.Info,
            missing ? Messages.ModMissing(mod) : Messages.ModDifferent(mod),
            wanted || !missing,
            fix
        );
    }

    /// <summary>
    /// The downloads a report carries for updated, required or default mods, in load order.
    /// Null when none of them is an update.
    /// </summary>
    public static ModUpdateSet? ModUpdateIn(IEnumerable<CheckItem> items)
    {
        // Ordering by LoadOrder keeps the downloads in the sequence the mods load, whatever order
        // the checks listed them in.
        List<FixAction.DownloadMod> downloads = items.Select(item => item.Fix)
            .OfType<FixAction.DownloadMod>()
            .Where(fix =>
                fix.IsUpdate || fix.Mod.Required || fix.Mod.InstallByDefault
            )
            .OrderBy(fix => fix.Mod.LoadOrder)
            .ToList();

        // Required or default downloads ride along only when at least one entry is an update, so a
        // plain first install never produces an update set on its own.
        if (!downloads.Any(fix => fix.IsUpdate))
        {
            return null;
        }

        return new ModUpdateSet(downloads);
    }
}
