using System.Collections.Generic;

namespace EvsaNex.App.Services;

/// <summary>Moment de la répétition de performance — imputation UI/Processus.</summary>
public sealed record PerfStep(
    string Name,
    double SettleMs,
    double BusyMs,
    double WatchedMs,
    double MaxOpMs,
    int OpsOver16Ms,
    int OpsOver50Ms,
    int Frames,
    double MaxFrameGapMs,
    double ProcessCpuMs = 0,
    double UiCpuMs = 0,
    double OtherCpuMs = 0,
    int Notifications = 0,
    int FullRefreshes = 0);

/// <summary>Rapport de performance.</summary>
public sealed record PerfReport(
    string Version,
    string Season,
    double Width,
    double Height,
    IReadOnlyList<PerfStep> Steps,
    IReadOnlyList<KeyValuePair<string, double>> Extras);
