using System.Windows.Input;

namespace EvsaNex.App.Mvvm;

/// <summary>
/// A command over a delegate that takes the command parameter. A parameter of another type is
/// refused; a missing one stands for <typeparamref name="T"/>'s null where the type has one.
/// </summary>
public sealed class RelayCommand<T> : ICommand
{
    private readonly Action<T> _execute;
    private readonly Func<T, bool>? _canExecute;

    public RelayCommand(Action<T> execute, Func<T, bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) =>
        TryRead(parameter, out var value) && (_canExecute?.Invoke(value) ?? true);

    public void Execute(object? parameter)
    {
        if (TryRead(parameter, out var value))
        {
            _execute(value);
        }
    }

    private static bool TryRead(object? parameter, out T value)
    {
        if (parameter is T typed)
        {
            value = typed;
            return true;
        }

        value = default!;
        return parameter is null && default(T) is null;
    }
}
