namespace Quararel.Maui.Behaviors;

/// <summary>
/// An asynchronous step a behavior can hold in its Actions collection.
/// </summary>
public interface IAction
{
    /// <summary>
    /// Executes an asynchronous operation.
    /// </summary>
    /// <param name="sender">The sender object.</param>
    /// <param name="parameter">The parameter object.</param>
    /// <returns>A <see cref="Task{bool}"/> representing the asynchronous operation.</returns>
    public Task<bool> Execute(object sender, object parameter);
}
