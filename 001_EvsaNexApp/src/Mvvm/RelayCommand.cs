using System.Windows.Input;

namespace EvsaNex.App.Mvvm;

/// <summary>
/// A command over a delegate. Its availability is read again whenever WPF requeries its commands
/// (<see cref="CommandManager.InvalidateRequerySuggested"/>).
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action? _execute;
    private readonly Func<Task>? _executeAsync;
    private readonly Func<bool>? _canExecute;
    private readonly Action<Exception>? _onError;

    public RelayCommand(Action execute, Func<bool>? canExecute = null)
    {
        _execute = execute;
        _canExecute = canExecute;
    }

    /// <summary>
    /// An asynchronous command: its exception goes to <paramref name="onError"/>; without one it
    /// escapes to the dispatcher, as any async handler's does.
    /// </summary>
    public RelayCommand(Func<Task> execute, Func<bool>? canExecute = null, Action<Exception>? onError = null)
    {
        _executeAsync = execute;
        _canExecute = canExecute;
        _onError = onError;
    }

    public event EventHandler? CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object? parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object? parameter)
    {
        if (_execute is not null)
        {
            _execute();
        }
        else
        {
            Run();
        }
    }

    private async void Run()
    {
        try
        {
            await _executeAsync!();
        }
        catch (Exception exception) when (_onError is not null)
        {
            _onError(exception);
        }
    }
}
