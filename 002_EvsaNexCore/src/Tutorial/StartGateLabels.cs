/*
 * Bundles every piece of text shown on the start gate screens into one immutable value, so a
 * complete set of labels is passed or replaced together.
 */
namespace EvsaNex.Core.Tutorial;

/// <summary>
/// As a positional record, it requires every label at construction and compares by value across all
/// of them.
/// </summary>
public sealed record StartGateLabels(
    string Kicker,
    string Title,
    string Lead,
    string Checking,
    string StepOf,
    string Help,
    string Erase,
    string SignOut,
    string OtherLanguage,
    string SignInButton,
    string ReconnectButton,
    string JoinDiscord,
    string LinkDiscord,
    string CheckAgain,
    string ReadTerms,
    string Accept,
    string FullTerms,
    string OfflineNotice,
    string NeedsUpdateNotice,
    string TermsBinding,
    string UpdateWaiting,
    string Cancel,
    string SigningIn,
    string SignInWait,
    string CopyLink,
    string Retry,
    string CopyDiagnostic,
    string UpdateNow,
    string CopyCode);
