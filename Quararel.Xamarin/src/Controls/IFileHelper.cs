/*
 * Platform-specific locations: a folder for document files and a base URL for resources.
 */
namespace Quararel.Xamarin.Controls
{
    public interface IFileHelper
    {
        string DocumentFilePath { get; }
        string ResourcesBaseUrl { get; }
    }
}
