/*
 * Names the two known reward kinds and checks a string exactly against them.
 */
namespace EvsaNex.Core.Community;

public static class RewardKind
{
    public const string Candy = "candy";
    public const string Caviar = "caviar";

    public static bool IsKnown(string kind) => kind is Candy or Caviar;
}
