namespace Quararel.Maui.Controls;

/// <summary>
/// Platform-supplied document file location and the base URL resources resolve against.
/// </summary>
public interface IFileHelper
{
    string DocumentFilePath { get; }
    string ResourcesBaseUrl { get; }
}
