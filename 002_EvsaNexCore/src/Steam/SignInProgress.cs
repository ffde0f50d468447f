/*
 * Carries the Steam sign-in address and whether a browser was opened for it.
 */
namespace EvsaNex.Core.Steam;

public sealed record SignInProgress(Uri LoginUrl, bool BrowserOpened);
