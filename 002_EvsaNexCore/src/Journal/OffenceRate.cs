namespace EvsaNex.Core.Journal;

/// <summary>Lifetime offence normalization. This computes a figure and writes no logbook.</summary>
public static class OffenceRate
{
    /// <summary>Offences per one thousand kilometres, rounded to two places.</summary>
    /// <param name="offences">Offence count numerator, including voided marks.</param>
    /// <param name="km">Lifetime eligible distance. Zero, negative or NaN produces zero.</param>
    /// <returns>Rounded displayed rate.</returns>
    public static double Per1000Km(int offences, double km) => Per(offences, km, 1000);

    /// <summary>Offences per one hundred kilometres, rounded to two places.</summary>
    /// <param name="offences">Offence count numerator, including voided marks.</param>
    /// <param name="km">Lifetime eligible distance. Zero, negative or NaN produces zero.</param>
    /// <returns>Rounded displayed rate.</returns>
    public static double Per100Km(int offences, double km) => Per(offences, km, 100);

    /// <summary>
    /// The negated test sends zero, negative and NaN distances to zero; 3 offences over 1500 km
    /// give 2 per 1000 km.
    /// </summary>
    private static double Per(int offences, double km, int unit) =>
        !(km > 0) ? 0 : Math.Round(offences / km * unit, 2);
}
