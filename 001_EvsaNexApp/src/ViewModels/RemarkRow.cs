/*
 * A display row: a time, a chip with its tone, and text.
 */
namespace EvsaNex.App.ViewModels;

public sealed record RemarkRow(string Time, string Chip, ChipTone Tone, string Text);
