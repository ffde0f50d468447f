/*
 * Shows guide cards and FPS test results as read-only properties. GuideCardViewModel passes card
 * fields through, numbers the steps, and hands link opening to a caller-supplied callback.
 * FpsResultViewModel formats a measurement that may be absent, showing placeholders until one
 * exists.
 */
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Graphics;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed class GuideCardViewModel
{
    private readonly DriverGuideCard _card;

    public GuideCardViewModel(DriverGuideCard card, Action<string> open)
    {
        _card = card;
        // Numbering is one-based: the step at index 0 gets the prefix "1.  " with two spaces.
        Steps = card.Steps.Select((step, index) => $"{index + 1}.  {step}").ToList();
        // Can-execute is false while the card has no link, so the callback only gets Link through
        // an enabled command.
        OpenLinkCommand = new RelayCommand(() => open(_card.Link!), () => _card.Link is not null);
    }

    public string Title => _card.Title;

    public string Summary => _card.Summary;

    public IReadOnlyList<string> Steps { get; }

    public string Requirement => _card.Requirement;

    public string Advice => _card.Advice;

    public string SupportNote => _card.SupportNote;

    public FeatureSupport Support => _card.Support;

    /// <summary>
    /// Any value other than Yes or No shows the to-check badge.
    /// </summary>
    public string SupportBadge => Support switch
    {
        FeatureSupport.Yes => "TA CARTE PEUT",
        FeatureSupport.No => "PAS POUR TA CARTE",
        _ => "À VÉRIFIER",
    };

    public string LinkLabel => _card.LinkLabel;

    public ICommand OpenLinkCommand { get; }
}

// Résultat du test de FPS, ou son absence.
public sealed class FpsResultViewModel
{
    /// <summary>
    /// Null until a test has run; each figure below then shows a dash.
    /// </summary>
    private readonly FpsMeasurement? _measurement;

    public FpsResultViewModel(Renderer renderer, FpsMeasurement? measurement)
    {
        _measurement = measurement;
        // Resolved once here, since the renderer name does not depend on any measurement.
        Renderer = Messages.RendererName(renderer);
    }

    public string Renderer { get; }

    public bool HasResult => _measurement is not null;

    public string Average => _measurement is null ? "—" : Messages.GraphicsFps(_measurement.Stats.AverageFps);

    public string OnePercentLow => _measurement is null
        ? "—" : Messages.GraphicsFps(_measurement.Stats.OnePercentLowFps);

    public string P99 => _measurement is null
        ? "—" : Messages.GraphicsMs(_measurement.Stats.P99FrameTimeMs);

    public string When => _measurement is null
        ? "Pas encore mesuré" : Messages.GraphicsTakenAt(_measurement.TakenAt, _measurement.Stats);
}
