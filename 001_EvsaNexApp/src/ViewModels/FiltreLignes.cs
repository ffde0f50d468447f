using System.Globalization;
using System.Windows.Input;
using EvsaNex.App;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community.Rankings;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

/// <summary>
/// One ranking row, ready to draw.  CompanyId is the transport company the
/// driver sits in, or null when it is not known.
/// </summary>
public sealed record RankRow(
    int Rank,
    string PublicId,
    string Name,
    string? Tag,
    string Detail,
    string Value,
    bool IsYou,
    BookState Book,
    PermitState Permit,
    long? CompanyId = null)
{
    /// <summary>
    /// An empty name gives "?" instead of throwing on Name[0].
    /// </summary>
    public string Initial => Name.Length > 0 ? char.ToUpperInvariant(Name[0]).ToString() : "?";

    /// <summary>
    /// Null and empty tags both draw nothing, without brackets.
    /// </summary>
    public string DisplayTag => Tag is { Length: > 0 } t ? "[" + t + "]" : string.Empty;

    public string BookKey => RankingMarks.BookKey(Book);

    public string PermitKey => RankingMarks.PermitKey(Permit);

    /// <summary>
    /// An empty PublicId marks a row that is not a driver.
    /// </summary>
    public bool IsDriver => PublicId.Length > 0;

    /// <summary>
    /// Invariant culture keeps the rank free of locale digit grouping.
    /// </summary>
    public string RankText => Rank.ToString(CultureInfo.InvariantCulture);
}

/// <summary>
/// An option of a filter dropdown, with the command that chooses it.
/// </summary>
public sealed class FilterOption : ObservableObject
{
    public FilterOption(string label, FilterChoice source, bool isSelected, ICommand choose)
    {
        Label = label;
        Source = source;
        IsSelected = isSelected;
        Choose = choose;
    }

    public string Label { get; }

    public FilterChoice Source { get; }

    /// <summary>
    /// Fixed at construction: a new selection means building new options.
    /// </summary>
    public bool IsSelected { get; }

    public ICommand Choose { get; }
}
