namespace Quararel.Maui.Models;

/// <summary>
/// Settings arrive as strings, so each implementation parses any numbers or flags it needs from
/// Parameters.
/// </summary>
public interface IAdvertisementProvider
{
    /// <summary>
    /// Gets the dictionary of key-value pairs that represent additional information or settings for the advertisement provider.
    /// </summary>
    /// <value>
    /// The dictionary of key-value pairs that represent additional information or settings for the advertisement provider.
    /// </value>
    Dictionary<string, string> Parameters { get; }
    /// <summary>
    /// Retrieves all the advertisement items available.
    /// </summary>
    /// <returns>A list of <see cref="AdvertisementItem"/> representing all the advertisement items.</returns>
    Task<List<AdvertisementItem>> GetAll();
}
