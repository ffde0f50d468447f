using EvsaNex.App.Mvvm;
using EvsaNex.Core.Seasons;

namespace EvsaNex.App;

/// <summary>
/// The seasonal theme the window shows, one for the whole app. It starts on the normal theme;
/// <see cref="Refresh"/> reads the calendar with the driver's setting.
/// </summary>
public sealed class ThemeSeason : ObservableObject
{
    private Season _current;

    private ThemeSeason()
    {
    }

    public static ThemeSeason Instance { get; } = new();

    /// <summary>The local day the calendar is read at.</summary>
    public static DateOnly Today => DateOnly.FromDateTime(DateTime.Now);

    public Season Current
    {
        get => _current;
        private set
        {
            if (Set(ref _current, value))
            {
                Raise(nameof(IsHalloween));
            }
        }
    }

    public bool IsHalloween => Current == Season.Halloween;

    /// <summary>
    /// Reads today's season; <paramref name="enabled"/> false keeps the normal theme whatever the
    /// date. Nothing is raised when the season stays the same.
    /// </summary>
    public void Refresh(bool enabled) => Current = SeasonalThemes.ActiveOn(Today, enabled);
}
