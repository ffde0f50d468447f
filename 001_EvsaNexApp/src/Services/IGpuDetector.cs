using EvsaNex.Core.Graphics;



namespace EvsaNex.App.Services;



/// <summary>Lit la carte graphique en cours chez Windows.</summary>

public interface IGpuDetector

{

    /// <summary>
    /// Returns the graphics card that Windows currently reports.
    /// </summary>
    GpuInfo Detect();

}
