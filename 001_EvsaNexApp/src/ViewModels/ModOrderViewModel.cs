using System.Collections.Generic;
using System.Windows.Input;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Localization;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Mods;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// Ce qui montre « l'ordre à respecter » dans la liste des compléments : les chips au-dessus de la liste et la
/// fenêtre d'aide. Il ne sait pas lui-même si des modules sont installés : on lui donne la lecture du jeu et le
/// manifeste (voir <see cref="Show"/>).
/// </summary>
public sealed class ModOrderViewModel : ObservableObject
{
    private ModUpdateNoticeText? _notice;
    private bool _isHelpOpen;

    public ModOrderViewModel()
    {
        OpenHelpCommand = new RelayCommand(() => IsHelpOpen = true);
        CloseHelpCommand = new RelayCommand(() => IsHelpOpen = false);
    }

    /// <summary>Ouvre la fenêtre « l'ordre à respecter ».</summary>
    public ICommand OpenHelpCommand { get; }

    /// <summary>Ferme cette fenêtre.</summary>
    public ICommand CloseHelpCommand { get; }

    public bool IsHelpOpen
    {
        get => _isHelpOpen;
        set => Set(ref _isHelpOpen, value);
    }

    /// <summary>Vrai dès que le diagnostic donne un bandeau.</summary>
    public bool HasNotice => _notice is not null;

    public string NoticeTitle => _notice?.Title ?? string.Empty;

    /// <summary>Le bandeau sous la liste.</summary>
    public string NoticeLine => _notice?.Line ?? string.Empty;

    /// <summary>Les constats de <see cref="ModOrderRules.Evaluate"/>, décrits par <see
    /// cref="Messages.ModOrderSentence"/>. Vide tant que le jeu n'a pas été lu.</summary>
    public IReadOnlyList<string> Found { get; private set; } = [];

    public bool HasFound => Found.Count > 0;

    /// <summary>La marche à suivre, numérotée (voir <see cref="Messages.ModOrderHelpSteps"/>).</summary>
    public IReadOnlyList<string> Steps { get; private set; } = [];

    /// <summary>Les compléments dans l'ordre voulu par le manifeste, numérotés (voir <see
    /// cref="ModOrderNotice.WantedOrder"/>).</summary>
    public IReadOnlyList<string> WantedOrder { get; private set; } = [];

    /// <summary>Met à jour tout ce qui dépend du diagnostic et du manifeste. <paramref name="reading"/> est `null`
    /// tant que le jeu n'a pas été lu : le bandeau et les chips sont alors vides.</summary>
    public void Show(CommunityManifest manifest, ModOrderReading? reading)
    {
        // Before the game has been read there are no findings, so the notice built from an empty
        // list gives no banner and no chips.
        var notable = reading is null ? [] : ModOrderRules.Evaluate(manifest, reading.Mods);
        _notice = ModOrderNotice.For(notable);
        Found =
        [
            .. notable.Select(finding =>
                Messages.ModOrderSentence(finding, reading?.Profile)
            ),
        ];
        // Steps and the wanted order are numbered from 1 for display, so the first entry reads "1.
        // …".
        Steps =
        [
            .. Messages.ModOrderHelpSteps(ModOrderNotice.OurMods(manifest)).Select(
                (step, index) => $"{index + 1}. {step}"
            ),
        ];
        WantedOrder =
        [
            .. ModOrderNotice
                .WantedOrder(manifest)
                .Select((name, index) => $"{index + 1}. {name}"),
        ];
        // Found, Steps and WantedOrder have private setters that raise nothing, and the other
        // properties read _notice, so each one is announced here once everything is rebuilt.
        foreach (
            var property in new[]
            {
                nameof(HasNotice),
                nameof(NoticeTitle),
                nameof(NoticeLine),
                nameof(Found),
                nameof(HasFound),
                nameof(Steps),
                nameof(WantedOrder),
            }
        )
        {
            Raise(property);
        }
    }
}
