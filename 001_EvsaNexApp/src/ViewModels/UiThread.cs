using System.Windows;
using EvsaNex.Core;

namespace EvsaNex.App.ViewModels;

internal static class UiThread
{
    /// <summary>Run the action on the UI thread if we are not on it already; otherwise inline.</summary>
    public static void PostOr(this System.Threading.SynchronizationContext? ui, Action action)
    {
        // A null context or already being on it runs the action synchronously, before this call
        // returns.
        if (ui is null || System.Threading.SynchronizationContext.Current == ui)
        {
            action();
            return;
        }
        // Post is asynchronous, so the action runs later and the caller does not wait for it.
        ui.Post(_ => action(), null);
    }
}
