/*
 * Lets callers delete a file named by a source path.
 */
namespace SafetyInspection
{
    public interface IFileManager
    {
        void DeleteFile(string source);
    }
}
