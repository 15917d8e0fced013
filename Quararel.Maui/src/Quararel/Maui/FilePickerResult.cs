/*
 * Holds a picked file's name and raw bytes; only code in this assembly can create it or read them.
 */
namespace Quararel.Maui
{
    public class FilePickerResult
    {
        #region Constructor

        internal FilePickerResult(string fileName, byte[] fileData)
        {
            FileName = fileName;
            FileData = fileData;
        }

        #endregion Constructor

        #region Properties

        internal string FileName { get; }
        /// <summary>
        /// The array passed to the constructor is stored as is, not copied.
        /// </summary>
        internal byte[] FileData { get; }

        #endregion Properties
    }
}
