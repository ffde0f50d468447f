namespace EvsaNex.App.ViewModels;

/// <summary>
/// <para>
/// Immutable snapshot of one hired driver's register card, built at registry
/// load by <see cref="AppDataService"/> so the per-driver overview
/// and the Edit Mode share one definition of the figures the AI
/// uses and previews — the same idea as <see cref="ManagedFirmFile"/> for the
/// firm register.
/// </para>
/// <para>
/// The money properties are the raw ETS € amounts and the <c>…Text</c>
/// fragments are the human-readable renderings, kept as two layers so WPF
/// cards surface the text while the editor reads the numbers — no
/// money-shaped string is ever parsed back into figures.
/// </para>
/// </summary>
/// <param name="Index">Zero-based position of the card in the register — the
/// key <c>saveHiredDriverDetails</c> uses to route an edit.</param>
/// <param name="Number">The <c>CompanyDriver "driverN"</c> key
/// (<c>CompanyDriver.WalletKey</c>).</param>
/// <param name="Title">The card heading (<c>Driver "driverN"</c>).</param>
/// <param name="HasFigures">True when the card has a figures line
/// to edit; false when it renders the "Not parsed yet" pill instead.</param>
public sealed record HiredDriverFile(
    int Index,
    string Number,
    string Title,
    string Where,
    string Leaves,
    string LeavesShare,
    double Net,
    double Wage,
    double Truck,
    string Earns,
    string WageText,
    string TruckText,
    string TruckNote,
    string Hometown,
    string Now,
    string Register,
    bool HasFigures);
