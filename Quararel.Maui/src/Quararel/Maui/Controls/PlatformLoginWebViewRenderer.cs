using Android.Content;
using Microsoft.Maui.Controls.Compatibility.Platform.Android;
using WebView = Microsoft.Maui.Controls.WebView;

namespace Quararel.Maui.Controls;

public class PlatformLoginWebViewRenderer : WebViewRenderer
{
    Context _context;

    public PlatformLoginWebViewRenderer(Context context) : base(context)
    {
        _context = context;
    }

    protected override void OnElementChanged(Microsoft.Maui.Controls.Platform.ElementChangedEventArgs<WebView> e)
    {
        base.OnElementChanged(e);

        // Unhook the bridge registered for the previous element so the same name can be added
        // again below.
        if (e.OldElement != null)
        {
            Control.RemoveJavascriptInterface("TWJsBridge");
            ((PlatformLoginWebView)Element).Cleanup();
        }
        if (e.NewElement != null)
        {
            // The client is set before loading so the first page already goes through it.
            Control.SetWebViewClient(new JavascriptWebViewClient(this));
            Control.AddJavascriptInterface(new JSBridge(this), "TWJsBridge");
            // Uri may be null, and the coalesce keeps null out of LoadUrl.
            Control.LoadUrl(((PlatformLoginWebView)Element).Uri ?? "");
        }
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            ((PlatformLoginWebView)Element).Cleanup();
        }
        base.Dispose(disposing);
    }
}
