/*
 * Pairs one DirectX 11 and one DirectX 12 measurement and gives each frame statistic as a percent
 * change from DX11 to DX12; only the 1% low change decides the winner.
 */
namespace EvsaNex.Core.Graphics;

public sealed record FpsComparison(FpsMeasurement DirectX11, FpsMeasurement DirectX12)
{
    /// Below this the two means simply differ between runs.
    public const double TiePercent = 3.0;

    public double AverageChangePercent => Change(DirectX11.Stats.AverageFps, DirectX12.Stats.AverageFps);

    public double OnePercentLowChangePercent
        => Change(DirectX11.Stats.OnePercentLowFps, DirectX12.Stats.OnePercentLowFps);

    public double P99ChangePercent
        => Change(DirectX11.Stats.P99FrameTimeMs, DirectX12.Stats.P99FrameTimeMs);

    /// <summary>
    /// A 1% low change of +2.5 is a tie, +5 favours DirectX12 and -5 favours DirectX11.
    /// </summary>
    public FpsWinner Winner
        => Math.Abs(OnePercentLowChangePercent) < TiePercent ? FpsWinner.Tie
            : OnePercentLowChangePercent > 0 ? FpsWinner.DirectX12
            : FpsWinner.DirectX11;

    /// <summary>
    /// Takes the newest measurement of each renderer, so the two may come from different runs;
    /// returns null when either renderer has none.
    /// </summary>
    public static FpsComparison? Latest(IEnumerable<FpsMeasurement> measurements)
    {
        var ordered = measurements.OrderByDescending(measurement => measurement.TakenAt).ToList();
        var directX11 = ordered.FirstOrDefault(measurement => measurement.Renderer == Renderer.DirectX11);
        var directX12 = ordered.FirstOrDefault(measurement => measurement.Renderer == Renderer.DirectX12);
        return directX11 is not null && directX12 is not null ? new FpsComparison(directX11, directX12) : null;
    }

    /// <summary>
    /// The change is relative to DX11, so 50 to 60 gives 20; a zero baseline yields 0 instead of
    /// dividing by zero.
    /// </summary>
    private static double Change(double before, double after) => before == 0 ? 0 : (after - before) / before * 100.0;
}
