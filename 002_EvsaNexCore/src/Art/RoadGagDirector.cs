namespace EvsaNex.Core.Art;

public sealed partial class RoadGagDirector
{
    /// <summary>Whether a scene holds the slot, from <see cref="TryBegin" /> until <see cref="End" />.</summary>
    public bool IsPlaying => Current is not null;
}
