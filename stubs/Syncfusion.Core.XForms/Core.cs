// Stand-in for the cancellable event arguments of Syncfusion.Core.XForms (not served here), which the
// signature pad's StrokeStarted event carries.
namespace Syncfusion.XForms.Core
{
    public class CancelEventArgs : System.EventArgs
    {
        public bool Cancel { get; set; }
    }
}
