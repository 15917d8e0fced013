/*
 * Android renderer for the login web view that wires up the JavaScript bridge. When a new element
 * arrives, it installs the client, registers a JSBridge under a fixed name and loads the element's
 * URI, or an empty string if there is none. When an element is replaced, the bridge is removed and
 * Cleanup is called on the renderer's element. Disposal also calls Cleanup.
 */
using Android.Content;
using Xamarin.Forms.Platform.Android;
using Android.Webkit;

namespace Quararel.Xamarin.Controls
{
	public class PlatformLoginWebViewRenderer : WebViewRenderer
	{
        readonly Context _context = null;

		public PlatformLoginWebViewRenderer(Context context) : base(context)
        {
			_context = context;
        }

        protected override void OnElementChanged(global::Xamarin.Forms.Platform.Android.ElementChangedEventArgs<global::Xamarin.Forms.WebView> e)
		{
			base.OnElementChanged(e);

			// Make sure elements are unloaded properly
			if (e.OldElement != null)
			{
                // Unregister callback value displayed in PlatformLoginWebViewRenderer
                Control.RemoveJavascriptInterface("TWJsBridge");
				((PlatformLoginWebView)Element).Cleanup();
            }

			if (e.NewElement != null)
			{
				Control.SetWebViewClient(new JavascriptWebViewClient(this));
				// Uses the same name removed above; page script reaches the bridge as a global
				// object of that name and calls invokeTWPlatformToken on it.
				Control.AddJavascriptInterface(new JSBridge(this), "TWJsBridge");
				Control.LoadUrl(((PlatformLoginWebView)(Element)).Uri ?? "");
			}
		}

		protected override void Dispose(bool disposing)
		{
			// Make sure elements are unloaded properly
			if (disposing)
			{
				((PlatformLoginWebView)Element).Cleanup();
			}

			base.Dispose(disposing);
		}
	}
}
