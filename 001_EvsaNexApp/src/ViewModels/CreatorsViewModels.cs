/*
 * Builds the cards for a creators list: each CreatorViewModel wraps one creator entry and turns
 * any community channels it is given into ChannelViewModel rows. Both types share the same open
 * callback, so every link opens through whatever the host passed in. The avatar is set later by
 * the host, and its setter raises a change notice so a card can show it once it arrives.
 */
using System.Windows.Input;
using System.Windows.Media;
using EvsaNex.App.Mvvm;
using EvsaNex.Core.Community;
using EvsaNex.Core.Manifest;
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

// One card per creator; a creator with a single channel gets no channel row.
public sealed class CreatorViewModel : ObservableObject
{
    private readonly Action<string> open;
    private ICommand? _openCommand;

    public CreatorViewModel(CreatorEntry entry, Action<string> open, IReadOnlyList<CommunityChannel>? channels = null)
    {
        this.open = open;
        Entry = entry;
        // Every channel row gets the same open callback as the card, so all links go through one
        // caller-supplied handler. A null list gives an empty row list, not null.
        Channels = channels is not null ? [.. channels.Select(channel => new ChannelViewModel(channel, this.open))] : [];
    }

    public CreatorEntry Entry { get; }
    public string Name => Entry.Name;

    /// <summary>
    /// Null parts are dropped before joining. For example, Role "Streamer" with a null Platform
    /// gives just "Streamer", and both set gives "Streamer · Twitch".
    /// </summary>
    public string Tagline => string.Join(" · ", new[] { Entry.Role, Entry.Platform }.Where(part => part is not null));

    public string Initial => Entry.Name[..1].ToUpperInvariant();

    public IReadOnlyList<ChannelViewModel> Channels { get; }
    public bool HasSeveralChannels => Channels.Count > 1;

    /// <summary>
    /// The arrow shows for zero or one channel, which is exactly when HasSeveralChannels is false.
    /// </summary>
    public bool ShowArrow => Channels.Count <= 1;

    /// <summary>
    /// The command is made on first read and reused after that, and it opens the entry's own URL.
    /// </summary>
    public ICommand OpenCommand => _openCommand ??= new RelayCommand(() => open(Entry.Url.AbsoluteUri));

    private ImageSource? _avatar;
    public ImageSource? Avatar { get => _avatar; set => Set(ref _avatar, value); }
}

public sealed class ChannelViewModel
{
    private readonly CommunityChannel channel;
    private readonly Action<string> open;
    private ICommand? _openCommand;

    public ChannelViewModel(CommunityChannel channel, Action<string> open)
    {
        this.channel = channel;
        this.open = open;
    }

    public string Platform => channel.Platform;
    public string Label => Messages.PlatformName(channel.Platform);
    public string ToolTip => "Ouvrir la chaîne " + Label;

    public ICommand OpenCommand => _openCommand ??= new RelayCommand(() =>
    {
        // The URL is opened only if the parser confirms it belongs to the channel's platform, and
        // it opens the verified URI it returns, not the raw one.
        if (CommunityContentParser.IsChannelOn(channel.Platform, channel.Url.AbsoluteUri, out var verified)) open(verified.AbsoluteUri);
    });
}
