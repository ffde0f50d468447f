/*
 * Audits one verified delivery against an economy's pay and XP limits and returns findings, each a
 * code with a readable detail. Inspect checks the paid amount against the offered one, the offer
 * against a per-kilometre safe ceiling and formula, and XP against a distance-based ceiling. It
 * then sorts the findings so that flags come first. Only three codes count as flags: an offer over
 * the formula but under the safe ceiling is reported without being one.
 */
using System.Globalization;
using System.Linq;

namespace EvsaNex.Core.Community.Rankings;
public static class PayXpFlags
{
    public const string OfferOverSafeCeiling = "offer_over_safe_ceiling";

    public const string OfferOverFormula = "offer_over_formula";

    public const string PaidOverOffered = "paid_over_offered";

    public const string XpOverSafeCeiling = "xp_over_safe_ceiling";

    public static bool IsFlag(string code)
    {
        // OfferOverFormula is absent here, so findings with that code have IsFlag false.
        return code is OfferOverSafeCeiling or PaidOverOffered or XpOverSafeCeiling;
    }
}
public sealed record PayXpFinding(string Code, string Detail)
{
    public bool IsFlag => PayXpFlags.IsFlag(Code);
}

public static class PayXpAudit
{
    public static IReadOnlyList<PayXpFinding> Inspect(VerifiedDelivery delivery, EconomyChecks economy)
    {
        var raw = new List<PayXpFinding>();
        if (VerificationEngine.IsPaidOverOffered(delivery))
        {
            raw.Add(new PayXpFinding(PayXpFlags.PaidOverOffered, string.Create(CultureInfo.InvariantCulture, $"paid {delivery.Revenue} $, over the {delivery.OfferedIncome} $ offered")));
        }
        // The offer checks need an offered amount and a planned distance above zero. Without them,
        // only the paid and XP checks run.
        if (delivery.OfferedIncome is { } offered && delivery.PlannedKm is { } km && km > 0)
        {
            // When PayRowFor yields no row, both offer checks are skipped.
            var row = economy.PayRowFor(null);
            if (row is { } pay)
            {
                // Example: SafeFixed 1000 and SafePerKm 50 over 200 km give a safe ceiling of
                // 11000, so an offer of 12000 is reported.
                var safe = pay.Pay.SafeFixed + (pay.Pay.SafePerKm * km);
                var formula = pay.Pay.FormulaFixed + (pay.Pay.FormulaPerKm * km);
                // The two offer findings exclude each other: an offer over the safe ceiling is
                // reported only as that, never also as over the formula.
                if (offered > safe)
                {
                    raw.Add(new PayXpFinding(PayXpFlags.OfferOverSafeCeiling, string.Create(CultureInfo.InvariantCulture, $"offered {offered} $ over the safe ceiling {safe:F0} $ ({pay.Pay.SafeFixed:F0} $ per job + {pay.Pay.SafePerKm:F2} $/km x {km} planned km, level {pay.Level}, economy set {economy.Set})")));
                }
                else if (offered > formula)
                {
                    raw.Add(new PayXpFinding(PayXpFlags.OfferOverFormula, string.Create(CultureInfo.InvariantCulture, $"offered {offered} $ over the formula {formula:F0} $ ({pay.Pay.FormulaFixed:F0} $ per job + {pay.Pay.FormulaPerKm:F2} $/km x {km} planned km, level {pay.Level}, economy set {economy.Set}) but under the safe ceiling {safe:F0} $")));
                }
            }

        }
        if (delivery.Xp is { } xp)
        {
            // XP is judged on the longer of driven and planned distance, with no plan counting as
            // 0 km. A delivery cut short is therefore not held to a lower ceiling than its plan.
            var distance = Math.Max(delivery.DistanceKm, delivery.PlannedKm ?? 0);
            var ceiling = economy.MaxXp(distance);
            if (xp > ceiling)
            {
                raw.Add(new PayXpFinding(PayXpFlags.XpOverSafeCeiling, string.Create(CultureInfo.InvariantCulture, $"{xp} XP over the safe ceiling {ceiling:F0} XP ({economy.SafeFixedXpPerJob:F0} XP per job + {economy.SafeMaxXpPerKm:F4} XP/km x {distance:F0} km, economy set {economy.Set})")));
            }

        }
        var findings = new List<PayXpFinding>();
        // Ordering puts flags first (true sorts before false when descending), then sorts by code
        // ordinally. The same findings therefore always come out in the same order.
        findings.AddRange(raw.OrderByDescending(finding => finding.IsFlag).ThenBy(finding => finding.Code, StringComparer.Ordinal));
        return findings;
    }
}
