/*
 * Adapts delegates to the WPF ICommand interface so buttons can bind to view model methods.
 * RelayCommand runs a synchronous action and raises its own CanExecuteChanged only when asked. The
 * two async variants forward CanExecuteChanged to CommandManager.RequerySuggested and block
 * re-entry with an _isExecuting flag while the awaited task runs. The generic variant casts the
 * command parameter to T for both its predicate and its action.
 */
using System;
using System.Windows.Input;

namespace MMInstaller.RelayCommands;

public class RelayCommand : ICommand
{
    private readonly Action _execute;
    private readonly Func<bool> _canExecute;

    public event EventHandler CanExecuteChanged;

    public RelayCommand(Action execute, Func<bool> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute;
    }

    /// <summary>
    /// With no predicate the command is always enabled.
    /// </summary>
    public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

    public void Execute(object parameter) => _execute();

    public void RaiseCanExecuteChanged()
    {
        CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }
}

public class AsyncRelayCommand : ICommand
{
    private readonly Func<Task> _execute;
    private readonly Func<bool> _canExecute;
    private bool _isExecuting;

    public AsyncRelayCommand(Func<Task> execute, Func<bool> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (() => true);
    }

    /// <summary>
    /// Subscribers are forwarded to CommandManager, so WPF requeries these commands on its own
    /// input events and whenever RaiseCanExecuteChanged calls InvalidateRequerySuggested.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    public bool CanExecute(object parameter) => !_isExecuting && _canExecute();

    /// <summary>
    /// CanExecute is false during the await, so a second click is ignored; the finally clears the
    /// flag even if the task throws, and the requery afterwards re-enables bound buttons.
    /// </summary>
    public async void Execute(object parameter)
    {
        if (CanExecute(parameter))
        {
            try
            {
                _isExecuting = true;
                await _execute();
            }
            finally
            {
                _isExecuting = false;
            }
        }
        RaiseCanExecuteChanged();
    }

    public void RaiseCanExecuteChanged()
    {
        CommandManager.InvalidateRequerySuggested();
    }
}

public class AsyncRelayCommand<T> : ICommand
{
    private readonly Func<T, Task> _execute;
    private readonly Func<T, bool> _canExecute;
    private bool _isExecuting;

    public AsyncRelayCommand(Func<T, Task> execute, Func<T, bool> canExecute = null)
    {
        _execute = execute ?? throw new ArgumentNullException(nameof(execute));
        _canExecute = canExecute ?? (_ => true);
    }

    public event EventHandler CanExecuteChanged
    {
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// The parameter is cast to T here and again in Execute, so the bound CommandParameter must be
    /// a T.
    /// </summary>
    public bool CanExecute(object parameter) => !_isExecuting && _canExecute((T)parameter);

    public async void Execute(object parameter)
    {
        if (CanExecute(parameter))
        {
            try
            {
                _isExecuting = true;
                await _execute((T)parameter);
            }
            finally
            {
                _isExecuting = false;
            }
        }
        RaiseCanExecuteChanged();
    }

    public void RaiseCanExecuteChanged()
    {
        CommandManager.InvalidateRequerySuggested();
    }
}
