/*
 * Forms web view client used by the login renderer, adding no behavior of its own.
 */
using Android.Webkit;
using Xamarin.Forms.Platform.Android;

namespace Quararel.Xamarin.Controls
{
	public class JavascriptWebViewClient : FormsWebViewClient
	{
		public JavascriptWebViewClient(PlatformLoginWebViewRenderer renderer) : base(renderer)
		{
		}
	}
}
