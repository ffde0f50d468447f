/*
 * Pairs a block title with its ranking rows, held as a read-only list.
 */
using EvsaNex.Core.Localization;

namespace EvsaNex.App.ViewModels;

public sealed record RankBlock(string Title, IReadOnlyList<RankRow> Rows);
