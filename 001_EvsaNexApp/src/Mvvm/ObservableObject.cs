using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace EvsaNex.App.Mvvm;

/// <summary>
/// The base of the view models: raises <see cref="PropertyChanged"/> for the views' bindings.
/// </summary>
public abstract class ObservableObject : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Stores the value and raises the change only when it differs from the stored one; the result
    /// says whether it did, so a setter can follow up with the properties computed from it.
    /// </summary>
    protected bool Set<T>(ref T field, T value, [CallerMemberName] string? propertyName = null)
    {
        if (EqualityComparer<T>.Default.Equals(field, value))
        {
            return false;
        }

        field = value;
        OnPropertyChanged(propertyName);
        return true;
    }

    /// <summary>
    /// Raises the change of one property; <see cref="string.Empty"/> tells the bindings that every
    /// property changed.
    /// </summary>
    protected void Raise(string? propertyName) => OnPropertyChanged(propertyName);

    protected void OnPropertyChanged(string? propertyName) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}
