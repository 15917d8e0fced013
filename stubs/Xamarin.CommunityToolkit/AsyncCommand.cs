// Stand-in for Xamarin.CommunityToolkit's AsyncCommand / IAsyncCommand (Xamarin.CommunityToolkit.ObjectModel):
// an ICommand that runs a Task-returning delegate; with allowsMultipleExecutions false it cannot run
// again while a run is still going.
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Xamarin.CommunityToolkit.ObjectModel
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }

    public interface IAsyncCommand<T> : ICommand
    {
        Task ExecuteAsync(T parameter);
    }

    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        readonly Func<T, Task> _Execute;
        readonly bool _AllowsMultipleExecutions;
        int _Running;

        public AsyncCommand(Func<T, Task> execute, bool allowsMultipleExecutions = true)
        {
            _Execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _AllowsMultipleExecutions = allowsMultipleExecutions;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _AllowsMultipleExecutions || _Running == 0;

        public async Task ExecuteAsync(T parameter)
        {
            _Running++;
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                await _Execute(parameter);
            }
            finally
            {
                _Running--;
                CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async void Execute(object parameter) => await ExecuteAsync(parameter is T value ? value : default);
    }

    public class AsyncCommand : AsyncCommand<object>, IAsyncCommand
    {
        public AsyncCommand(Func<Task> execute, bool allowsMultipleExecutions = true)
            : base(_ => execute(), allowsMultipleExecutions)
        {
        }

        public Task ExecuteAsync() => ExecuteAsync(null);
    }
}
