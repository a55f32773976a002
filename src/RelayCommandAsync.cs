/*
 * ICommand whose action returns a Task, used for the view model's commands. Execute awaits that
 * Task and then asks WPF to re-query CanExecute. With no predicate, the command can always run.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Rail_Track_Viewer
{
  public class RelayCommandAsync : ICommand
  {
    private readonly Func<object, Task> executedMethod;

    private readonly Func<object, bool> canExecuteMethod;

    /// <summary>
    /// Forwards subscriptions to CommandManager.RequerySuggested, so WPF's own input events decide
    /// when bound controls re-check CanExecute.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add
      {
        CommandManager.RequerySuggested += value;
      }

      remove
      {
        CommandManager.RequerySuggested -= value;
      }
    }

    public RelayCommandAsync(Func<object, Task> execute)
        : this(execute, null)
    {
    }

    public RelayCommandAsync(Func<object, Task> execute, Func<object, bool> canExecute)
    {
      this.executedMethod = execute ?? throw new ArgumentNullException("execute");
      this.canExecuteMethod = canExecute;
    }

    public bool CanExecute(object parameter)
    {
      return this.canExecuteMethod == null || this.canExecuteMethod(parameter);
    }

    /// <summary>
    /// The method is async void because ICommand.Execute returns nothing. Callers get control back
    /// at the first await, before the action finishes.
    /// </summary>
    public async void Execute(object parameter)
    {
      await this.executedMethod(parameter);

      // Runs only after the action completes, so button states refresh once the work is done.
      CommandManager.InvalidateRequerySuggested();
    }
  }
}
