// Stand-in for CommunityToolkit.Maui's MediaElement: it holds its settings and source but plays nothing (no device).
using Microsoft.Maui;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Views
{
    public abstract class MediaSource
    {
        public static MediaSource FromFile(string path) => new FileMediaSource { Path = path };
    }

    public class FileMediaSource : MediaSource
    {
        public string Path { get; set; }
    }

    public class MediaElement : View
    {
        public bool ShouldAutoPlay { get; set; }
        public bool ShouldShowPlaybackControls { get; set; }
        public bool ShouldKeepScreenOn { get; set; }
        public Aspect Aspect { get; set; }
        public MediaSource Source { get; set; }
    }
}
