namespace Quararel.Maui.Models;

public interface ISafetyDocItemProvider
{
    Dictionary<string, string> Parameters { get; }

    /// <summary>
    /// Unlike the other providers, GetAll takes a search text to filter results.
    /// </summary>
    Task<List<SafetyDocItem>> GetAll(string searchText);
}
