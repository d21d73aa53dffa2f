// Stand-in for Nito.Mvvm (not served here): AsyncCommand, an ICommand over an async delegate that cannot be executed
// again while it runs.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Nito.Mvvm
{
    public class AsyncCommand : ICommand
    {
        readonly Func<object, Task> execute;
        bool executing;

        public AsyncCommand(Func<object, Task> executeAsync) => execute = executeAsync;
        public AsyncCommand(Func<Task> executeAsync) : this(_ => executeAsync()) { }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => !executing;

        public async Task ExecuteAsync(object parameter)
        {
            SetExecuting(true);
            try
            {
                await execute(parameter);
            }
            finally
            {
                SetExecuting(false);
            }
        }

        // A failure is kept by the command, not thrown into the UI loop; here it is shown on the console.
        public async void Execute(object parameter)
        {
            try
            {
                await ExecuteAsync(parameter);
            }
            catch (Exception e)
            {
                Console.WriteLine("[comando] " + e.GetType().Name + ": " + e.Message);
            }
        }

        void SetExecuting(bool value)
        {
            executing = value;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
