namespace Quararel.Maui.Models;

/// <summary>
/// Supplies pick-list items with the same Parameters and GetAll shape as the other providers.
/// </summary>
public interface IListItemProvider
{
    /// <summary>
    /// Dictionary of key-value pairs that represent type-specific configuration options available for providers of this type.
    /// </summary>
    Dictionary<string, string> Parameters { get; }

    /// <summary>
    /// Gets all items from the provider.
    /// </summary>
    /// <returns>A Task of List of DropDownListItem representing all items from the provider</returns>
    Task<List<DropDownListItem>> GetAll();
}
