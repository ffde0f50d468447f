/*
 * Turns the screen size and scale from config.cfg, the mod's log and OptiScaler's log into a list
 * of findings, plus the sizes and ratios the screen displays. Diagnose stops early when config.cfg
 * has no screen size or when neither upscaler is installed. Otherwise it settles on a mode, a
 * render size and a target size, and compares the target with the screen. It then hands over to
 * AddUpscalerFindings for the backend checks. Findings are appended in the order they are
 * produced.
 */
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Graphics;

// The plain-language diagnosis behind the "Mise à l'échelle" screen, kept out of the UI so the
// maths can be unit tested.
//
// Facts it works from:
//   * OptiScaler's log: the render and display sizes it saw and the backend it used;
//   * the mod's log: the ratio that was applied;
//   * config.cfg: the screen size and scale the game wrote when it booted.
public static class UpscalingDiagnoser
{
    /// <summary>
    /// Half-width of the band around the screen width in which the target counts as a fit: at 1920
    /// pixels, targets from 1824 to 2016 pass.
    /// </summary>
    private const double Tolerance = 0.05;

    public static Diagnosis Diagnose(DiagnosisInput input)
    {
        var findings = new List<DiagnosisFinding>();
        var game = input.Game;

        if (!game.HasScreen)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Info,
                "Le lanceur ne trouve pas la résolution de ton écran dans config.cfg. Lance le jeu une fois, quitte-le, puis reviens ici."));
            // Without a screen size nothing can be measured, so every size and ratio is left null
            // and only the mode the user picked is passed back.
            return new Diagnosis(findings, input.ChosenMode, false, null, null, null, null);
        }

        var screen = new PixelSize(game.Width!.Value, game.Height!.Value);
        findings.Add(new DiagnosisFinding(FindingLevel.Info, Messages.DiagnosisGame(screen, game.Scale)));

        if (!input.Install.Any)
        {
            findings.Add(game.Scale > 1.05
                ? new DiagnosisFinding(FindingLevel.Warning, Messages.DiagnosisSupersampling(game.Scale))
                : new DiagnosisFinding(FindingLevel.Info,
                    "Ni Snowy Moon ni OptiScaler dans ton jeu : c'est le TAA d'ATS qui fait l'image. L'onglet « Mise à l'échelle » explique comment ajouter DLSS, FSR ou XeSS."));
            // With neither mod installed no mode or ratio applies, so the result carries no mode
            // and no sizes.
            return new Diagnosis(findings, null, false, null, null, null, null);
        }

        var log = input.Log;
        var ratioFromModLog = log?.Ratio;
        // A ratio read from the mod's log outranks the user's choice. chosen stays null when that
        // ratio is absent, which later marks the mode as not confirmed by the log.
        UpscaleMode? chosen = ratioFromModLog is { } r ? UpscaleModes.FromRatio(r) : null;
        var mode = chosen ?? input.ChosenMode;

        // The resolution the game was actually built at. Prefer what the log saw when it agrees
        // with config.cfg; otherwise the screen at the game's scale.
        var expectedRender = PixelSize.Of(screen.Width * game.Scale, screen.Height * game.Scale);
        var seenRender = log?.Render;
        // Only the width is compared, within 2% of the expected width: a 2560 screen at scale 0.5
        // expects 1280, so a logged width from 1255 to 1305 is accepted.
        var renderAgrees = seenRender is not null
            && Math.Abs(seenRender.Width - expectedRender.Width) <= expectedRender.Width * 0.02;
        // The null-forgiving access holds because renderAgrees is only true when the log's render
        // size exists.
        var render = renderAgrees ? log!.Render : expectedRender;

        var ratio = ratioFromModLog ?? (mode is { } m ? (double?)UpscaleModes.Ratio(m) : null);
        // When the log agrees, its display size is taken as is. Otherwise the target is the render
        // size times the ratio, so 1280×720 at 1.5 gives 1920×1080, and the target stays null when
        // no ratio is known.
        var aimed = renderAgrees
            ? log!.Display
            : (ratio is { } k ? PixelSize.Of(render.Width * k, render.Height * k) : null);

        // The inverse of the ratio, 1.5 giving about 0.667, is snapped to the closest menu step
        // for display.
        var requestedRatio = ratio is { } r2 ? 1 / r2 : (double?)null;
        var shown = requestedRatio is { } re ? UpscaleModes.ClosestMenuStep(re) : (double?)null;

        if (input.Install.HasOptiScaler && log is null)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Info,
                "OptiScaler est installé, mais son journal est introuvable : lance le jeu une fois (avec LogToFile = true, comme dans nos préréglages), puis clique « Relire »."));
        }
        else if (!input.Install.HasOptiScaler && chosen is null)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Info,
                mode is null
                    ? "Le journal de Snowy Moon n'est pas lisible : choisis ci-dessous le mode DLSS que tu as mis dans son menu."
                    : Messages.DiagnosisModeChosen(mode.Value)));
        }

        if (game.Scale > 1.05)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Problem, Messages.DiagnosisAboveHundred(game.Scale)));
        }

        if (aimed is not null)
        {
            var target = aimed;
            // When the log supplied a display size but no ratio is known, there is no menu step,
            // so no size finding is added.
            if (shown is { } sh)
            {
                if (target.Width > screen.Width * (1 + Tolerance))
                {
                    // When the log shows a fallback, name the upscaler that could not start.
                    var declined = renderAgrees && input.Log!.FellBack
                        ? (input.Family == GpuFamily.Rx9000 ? "FSR 4" : "l'upscaler")
                        : null;
                    findings.Add(new DiagnosisFinding(FindingLevel.Problem,
                        Messages.DiagnosisTooBig(render, target, screen, sh, declined)));
                }
                else if (target.Width < screen.Width * (1 - Tolerance))
                {
                    findings.Add(new DiagnosisFinding(FindingLevel.Warning,
                        Messages.DiagnosisTooSmall(render, target, screen, sh)));
                }
                else
                {
                    findings.Add(new DiagnosisFinding(FindingLevel.Ok, Messages.DiagnosisFits(render, target)));
                }
            }
        }

        AddUpscalerFindings(findings, input);

        return new Diagnosis(findings, mode, chosen is not null, render, aimed, requestedRatio, shown);
    }

    private static void AddUpscalerFindings(List<DiagnosisFinding> findings, DiagnosisInput input)
    {
        if (!input.Install.HasOptiScaler) return;

        // Recommended backend per GPU family. Families not listed get no recommendation and skip
        // the mismatch check.
        string? expected = input.Family switch
        {
            GpuFamily.Rx9000 => "fsr31_12",
            GpuFamily.Arc => "xess",
            GpuFamily.Gtx10To16 or GpuFamily.Rx5000 or GpuFamily.Rx6000To7000 => "fsr31",
            _ => null,
        };

        if (expected != null && input.IniUpscaler is { } chosen
            && !string.Equals(chosen, expected, StringComparison.OrdinalIgnoreCase))
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Warning,
                Messages.DiagnosisWrongUpscaler(chosen, expected)));
        }

        var log = input.Log;
        if (log is null) return;

        // The early return means no backend finding is added on top of a fallback. Diagnose may
        // already have reported a too-large target for the same cause.
        if (log.FellBack)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Problem,
                "OptiScaler est retombé sur FSR 2.2.1 : FSR n'a pas pu démarrer (« _createContext error » dans son journal). C'est presque toujours une image fabriquée trop grande : baisse l'Échelle."));
            return;
        }

        // FSR 4 is reported only when the log confirms both an RDNA 4 card and the driver's FSR 4 upgrade.
        if (log.Backend == "fsr31_12" && log.Rdna4 == true && log.Fsr4Update == true)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Ok,
                "FSR 4 est actif : OptiScaler en fsr31_12 sur ta Radeon RX 9000, avec la mise à niveau FSR 4 du pilote AMD."));
        }
        else if (log.Backend is { } backend)
        {
            findings.Add(new DiagnosisFinding(FindingLevel.Info, Messages.DiagnosisBackend(backend)));
        }
    }
}
