/*
 * Receives calls from page JavaScript in an Android WebView and forwards the payload to the login
 * web view's success callback. The renderer is held weakly, so the Java-side bridge object does
 * not keep it alive. Each call moves to the main thread and checks that the renderer still has an
 * element. It also checks that the page now shown shares scheme and host with the element's login
 * URI, and only then passes the data on.
 */
using Android.Webkit;
using Quararel.Xamarin.Controls;
using System;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
	public class JSBridge : Java.Lang.Object
	{
		readonly WeakReference<PlatformLoginWebViewRenderer> platformLoginWebViewRenderer;

        public JSBridge(PlatformLoginWebViewRenderer platformLoginRenderer)
        {
			platformLoginWebViewRenderer = new WeakReference<PlatformLoginWebViewRenderer>(platformLoginRenderer);
        }

		[Android.Webkit.JavascriptInterface]
		[Java.Interop.Export("invokeTWPlatformToken")]
		public async void InvokeAction(string data)
		{
			if (platformLoginWebViewRenderer    != null &&
				platformLoginWebViewRenderer.TryGetTarget(out PlatformLoginWebViewRenderer platformLoginRenderer))
			{
				await Device.InvokeOnMainThreadAsync(async () =>
				{
					var loginWebView = (PlatformLoginWebView)platformLoginRenderer.Element;
					if (loginWebView == null || !IsLoginPageOrigin(platformLoginRenderer.Control?.Url, loginWebView.Uri))
						return;

					await loginWebView.InvokeLoginSuccessCallback(data);
				});
			}
		}

		static bool IsLoginPageOrigin(string currentUrl, string loginUrl)
		{
			// Only scheme, host and port are compared, ignoring case, so another path on the login
			// host matches. A different host or port, a null URL or a relative URL does not.
			if (!System.Uri.TryCreate(currentUrl, UriKind.Absolute, out System.Uri current) ||
				!System.Uri.TryCreate(loginUrl, UriKind.Absolute, out System.Uri login))
				return false;

			return System.Uri.Compare(current, login, UriComponents.SchemeAndServer, UriFormat.Unescaped, StringComparison.OrdinalIgnoreCase) == 0;
		}
	}
}
