using System.Collections.Generic;
using System.Windows;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Manifest;

namespace EvsaNex.App.ViewModels;

/// <summary>A line of notes, already split into words, shown on its own in the reader.</summary>
public sealed class NotesLineViewModel : ObservableObject
{
    private IReadOnlyList<NotesSegment> _segments;
    private readonly string _folded;
    private string? _query;
    private bool _isCurrent;

    public NotesLineViewModel(NotesLine line)
    {
        Line = line;
        // The text is folded once here, so the search that runs on each keystroke only compares
        // strings.
        _folded = NotesText.Fold(line.Text);
        _segments = NotesText.Segments(line);
    }

    public NotesLine Line { get; }

    /// <summary>What that line is: the template tells a heading from a paragraph (see <see
    /// cref="NotesLineKind"/>).</summary>
    public NotesLineKind Kind => Line.Kind;

    /// <summary>Whether the line is an element of a list, shown with its mark.</summary>
    public bool IsBullet => Line.Kind == NotesLineKind.Bullet;

    /// <summary>The space around the line, by its kind and its level.</summary>
    public Thickness Margin =>
        Line.Kind switch
        {
            NotesLineKind.Title => new Thickness(0, 0, 0, 6),
            NotesLineKind.Heading => new Thickness(0, 26, 0, 4),
            NotesLineKind.Note => new Thickness(0, 18, 0, 2),
            NotesLineKind.Quote => new Thickness(14, 10, 0, 0),
            NotesLineKind.Bullet => new Thickness(Line.Level * 22, 3, 0, 0),
            NotesLineKind.Detail => new Thickness(Line.Level * 22 + 16, 0, 0, 0),
            _ => new Thickness(0, 6, 0, 0),
        };

    /// <summary>The words that make up the line, in order, with the part that matches the search set apart (see <see
    /// cref="NotesSegment"/>).</summary>
    public IReadOnlyList<NotesSegment> Segments
    {
        get => _segments;
        private set => Set(ref _segments, value);
    }

    /// <summary>Whether this line is where the pointer is: it brightens back up while the others stay dimmed.</summary>
    public bool IsCurrent
    {
        get => _isCurrent;
        set => Set(ref _isCurrent, value);
    }

    /// <summary>Whether the line's folded words hold the folded search.</summary>
    public bool Contains(string foldedQuery) => foldedQuery.Length > 0 && _folded.Contains(foldedQuery, StringComparison.Ordinal);

    /// <summary>Rebuilds the words with the part that matches the search highlighted, or with nothing highlighted
    /// when the line is not a match.</summary>
    public void Highlight(string foldedQuery, bool isMatch)
    {
        var term = isMatch ? foldedQuery : null;
        // A line that is not a match always gets null. It is rebuilt once when it stops matching
        // and then left alone until the term changes.
        if (term == _query)
        {
            return;
        }

        _query = term;
        Segments = NotesText.Segments(Line, term);
    }
}
