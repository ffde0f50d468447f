/*
 * Turns a detected card into the graphics screen's driver-feature cards. The vendor picks which
 * features apply, then Card sets each feature's support from the card's family, as
 * UpscalingGuide.FamilyOf gives it, or from the RTX or GTX number in its model name. The support
 * level then picks the note: a too-old message for No, a shared unsure message for Unknown, and,
 * for AFMF on a supported card, a driver update hint. Each card carries fixed localized texts and
 * a vendor page, except the unknown-card one, which has no steps and no link.
 */
using System.Text.RegularExpressions;
using EvsaNex.Core.Localization;

namespace EvsaNex.Core.Graphics;

/// <summary>
/// The driver features to show for a card: AFMF and RSR for AMD, Smooth Motion and NIS for
/// NVIDIA, a card that says there is nothing for Intel, and one that names them all when the card
/// is not known. The launcher never changes the driver's settings: these are guides only.
/// </summary>
public static partial class DriverGuides
{
    /// <summary>
    /// A null gpu has no vendor, so it yields the single unknown-card card.
    /// </summary>
    public static IReadOnlyList<DriverGuideCard> For(GpuInfo? gpu)
        => FeaturesOf(gpu?.Vendor).Select(feature => Card(feature, gpu)).ToList();

    private static DriverFeature[] FeaturesOf(GpuVendor? vendor) => vendor switch
    {
        GpuVendor.Amd => [DriverFeature.Afmf, DriverFeature.Rsr],
        GpuVendor.Nvidia => [DriverFeature.SmoothMotion, DriverFeature.Nis],
        GpuVendor.Intel => [DriverFeature.IntelNone],
        _ => [DriverFeature.UnknownCard],
    };

    private static DriverGuideCard Card(DriverFeature feature, GpuInfo? gpu)
    {
        // A null family means the card could not be placed, which AFMF and RSR read as Unknown
        // rather than No.
        var family = UpscalingGuide.FamilyOf(gpu);
        switch (feature)
        {
            case DriverFeature.Afmf:
            {
                var support = family switch
                {
                    GpuFamily.Rx6000To7000 or GpuFamily.Rx9000 => FeatureSupport.Yes,
                    null => FeatureSupport.Unknown,
                    _ => FeatureSupport.No,
                };
                // On a supported card, a readable driver version below 25.3.1 adds the update
                // hint: "24.12.1" shows it, while "25.3.1" or an unreadable version shows nothing.
                var note = support switch
                {
                    FeatureSupport.No => Messages.GraphicsAfmfTooOld,
                    FeatureSupport.Unknown => Messages.GraphicsCardUnsure,
                    _ => IsOlderThan(gpu?.VendorDriverVersion, new Version(25, 3, 1)) ? Messages.GraphicsAfmfUpdateDriver : string.Empty,
                };
                return new DriverGuideCard(
                    Messages.GraphicsAfmfTitle, Messages.GraphicsAfmfSummary, Messages.GraphicsAfmfSteps,
                    Messages.GraphicsAfmfRequirement, string.Empty, note, support,
                    Messages.GraphicsLinkAmd, "https://www.amd.com/en/products/software/adrenalin/afmf.html");
            }

            // RSR reaches one family further back than AFMF: an Rx5000 card is Yes here but No for
            // AFMF.
            case DriverFeature.Rsr:
            {
                var support = family switch
                {
                    GpuFamily.Rx5000 or GpuFamily.Rx6000To7000 or GpuFamily.Rx9000 => FeatureSupport.Yes,
                    null => FeatureSupport.Unknown,
                    _ => FeatureSupport.No,
                };
                return new DriverGuideCard(
                    Messages.GraphicsRsrTitle, Messages.GraphicsRsrSummary, Messages.GraphicsRsrSteps,
                    Messages.GraphicsRsrRequirement, Messages.GraphicsAmdAdvice, Note(support, Messages.GraphicsRsrTooOld), support,
                    Messages.GraphicsLinkAmd, "https://www.amd.com/en/products/software/adrenalin/radeon-super-resolution.html");
            }

            case DriverFeature.SmoothMotion:
            {
                // gpu cannot be null here, since only a non-null card gives the NVIDIA vendor. A
                // model with neither an RTX nor a GTX number is Unknown, and a named GeForce is
                // Yes only in the Rtx40To50 family, so a GTX 1060 is No.
                var support = !IsKnownGeForce(gpu!.Model)
                    ? FeatureSupport.Unknown
                    : family == GpuFamily.Rtx40To50 ? FeatureSupport.Yes : FeatureSupport.No;
                return new DriverGuideCard(
                    Messages.GraphicsSmoothMotionTitle, Messages.GraphicsSmoothMotionSummary, Messages.GraphicsSmoothMotionSteps,
                    Messages.GraphicsSmoothMotionRequirement, string.Empty, Note(support, Messages.GraphicsSmoothMotionTooOld), support,
                    Messages.GraphicsLinkNvidia,
                    "https://www.nvidia.com/en-us/geforce/news/nvidia-app-global-dlss-overrides-rtx-40-series-smooth-motion/");
            }

            case DriverFeature.Nis:
            {
                // Every RTX, and a GTX from the 900 series on.
                var gtx = GtxPattern().Match(gpu!.Model);
                // For example, "GeForce GTX 1060" matches with 1060, which is at least 900, so it
                // is Yes. "GTX 760" is No, and any model with an RTX generation is Yes without the
                // GTX test.
                var support = !IsKnownGeForce(gpu.Model)
                    ? FeatureSupport.Unknown
                    : GpuDrivers.RtxGeneration(gpu.Model) is not null
                        || (gtx.Success && int.Parse(gtx.Groups["number"].Value, System.Globalization.CultureInfo.InvariantCulture) >= 900)
                        ? FeatureSupport.Yes
                        : FeatureSupport.No;
                // With an empty too-old text, an unsupported card gets no note, only its No
                // support.
                return new DriverGuideCard(
                    Messages.GraphicsNisTitle, Messages.GraphicsNisSummary, Messages.GraphicsNisSteps,
                    Messages.GraphicsNisRequirement, string.Empty, Note(support, string.Empty), support,
                    Messages.GraphicsLinkNvidia,
                    "https://www.nvidia.com/en-us/geforce/news/nvidia-image-scaler-dlss-rtx-november-2021-updates/");
            }

            case DriverFeature.IntelNone:
                return new DriverGuideCard(
                    Messages.GraphicsIntelTitle, Messages.GraphicsIntelSummary, Messages.GraphicsIntelSteps,
                    Messages.GraphicsIntelRequirement, string.Empty, string.Empty, FeatureSupport.No,
                    Messages.GraphicsLinkIntel, "https://www.intel.com/content/www/us/en/support/detect.html");

            default:
                return new DriverGuideCard(
                    Messages.GraphicsUnknownTitle, Messages.GraphicsUnknownSummary, [],
                    Messages.GraphicsUnknownRequirement, string.Empty, string.Empty, FeatureSupport.Unknown,
                    string.Empty, null);
        }
    }

    /// <summary>
    /// Shared by RSR, Smooth Motion and NIS. AFMF builds its own note because its supported case
    /// may add the driver hint.
    /// </summary>
    private static string Note(FeatureSupport support, string tooOld) => support switch
    {
        FeatureSupport.No => tooOld,
        FeatureSupport.Unknown => Messages.GraphicsCardUnsure,
        _ => string.Empty,
    };

    /// <summary>A model whose name gives its RTX or GTX number.</summary>
    private static bool IsKnownGeForce(string model)
        => GpuDrivers.RtxGeneration(model) is not null || GtxPattern().IsMatch(model);

    /// <summary>False when the version cannot be read: nothing is said about it then.</summary>
    private static bool IsOlderThan(string? version, Version minimum)
        => Version.TryParse(version, out var read) && read < minimum;

    /// <summary>
    /// Case and the spaces after GTX are ignored, so "gtx1080" gives 1080. The number must stand
    /// alone with three or four digits, so a longer run of digits does not match.
    /// </summary>
    [GeneratedRegex(@"\bGTX\s*(?<number>\d{3,4})\b", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
    private static partial Regex GtxPattern();
}
