using System;
using System.IO;

namespace Quararel.Maui.Pages
{
    /// <summary>
    /// Plain carrier with no checks; either property stays null until whoever raises the event sets
    /// it.
    /// </summary>
    public class ImageEditorSaveEventArgs:EventArgs
    {
        /// <summary>
        /// get and set location of a cropped image
        /// </summary>
        public string Location { get; set; }


        /// <summary>
        /// get or set SavedPhotoStream
        /// </summary>
        public Stream SavedPhotoStream { get; set; }
    }
}
