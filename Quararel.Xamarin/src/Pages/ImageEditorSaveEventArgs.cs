using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Pages
{
    /// <summary>
    /// Event arguments for saving the edited image.
    /// </summary>
    public class ImageEditorSaveEventArgs : EventArgs
    {
        /// <summary>
        /// Stores the location path/URL where the edited image was saved when given a file path.
        /// </summary>
        public string Location { get; set; }
        /// <summary>
        /// Stores the stream that can be used to save the edited image when given a stream.
        /// </summary>
        public Stream SavedPhotoStream { get; set; }
    }
}
