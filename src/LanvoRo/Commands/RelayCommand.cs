using System.Windows;
using System.Windows.Input;

namespace LanvoRo.Commands;


/// <summary>
/// Simple ICommand that can be used when building the MVVM pattern
/// </summary>
public class RelayCommand : ICommand
{
    /// <summary>
    /// Set only by the parameterless constructor; when set it takes precedence over m_execute.
    /// </summary>
    private readonly Action _act;
    private readonly Predicate<object> m_canExecute;
    private readonly Action<object> m_execute;

    /// <summary>
    /// Constructor that takes an action without parameters
    /// </summary>
    public RelayCommand(Action act)
    {
        _act = act;
    }
    /// <summary>
    /// Constructor that takes one function with one parameter
    /// </summary>
    /// <param name="execute">The function that executes</param>
    /// <param name="canExecute">The function that checks if its ok to execute</param>
    public RelayCommand(Action<object> execute , Predicate<object> canExecute = null) 
    {
        // The parameter form requires an action, unlike the parameterless constructor.
        m_execute = execute ?? throw new ArgumentNullException("Execute");
        m_canExecute = canExecute;
    }

    /// <summary>
    /// Function that is run before the command is executed
    /// </summary>
    /// <param name="parameter">A value used to indicate if its okay to execute or not</param>
    public bool CanExecute(object parameter = null)
    {
        // A null parameter always counts as executable, even when a predicate is given.
        return parameter == null || m_canExecute == null || m_canExecute(parameter);
    }

    /// <summary>
    /// The event that needs to be run when the method is called
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
        // Forwards to WPF's RequerySuggested, so CanExecute is re-queried on its global triggers
        // rather than raised by this class.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// Method that executed the command
    /// </summary>
    public void Execute(object parameter = null)
    {
        if (_act != null)
        {
            _act();
            return;
        }

        // Reached only when the parameter constructor was used, so m_execute is set.
        m_execute(parameter);
    }

    /// <summary>
    /// Closes the Window passed as the parameter; any other parameter is ignored.
    /// </summary>
    public class CloseCommand : ICommand
    {
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public void Execute(object parameter)
        {
            if (parameter is not Window win) return;
            win.Close();
        }
    }
}
