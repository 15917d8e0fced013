/*
 * Login WebView with a bindable Uri and at most one success callback. Whatever code detects a
 * successful login passes its data string to InvokeLoginSuccessCallback, which awaits the
 * registered callback, and Cleanup drops that callback.
 */
using System;
using System.Threading.Tasks;
using Quararel.Xamarin.Logging;
using Quararel.Xamarin.Services;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    public class PlatformLoginWebView : WebView
    {
        public const string PLATFORM_TOKEN_FUNCTION_NAME = "invokeTWPlatformToken";
        public static readonly BindableProperty UriProperty = BindableProperty.Create(nameof(Uri),
            typeof(string), typeof(PlatformLoginWebView));

        private Func<string, Task> successCallback;

        public PlatformLoginWebView()
        {
        }

        public string Uri
        {
            get { return (string)GetValue(UriProperty); }
            set { SetValue(UriProperty, value); }
        }

        /// <summary>
        /// Each registration replaces any earlier callback; only one is kept.
        /// </summary>
        public void RegisterLoginSuccessCallback(Func<string, Task> callback)
        {
            successCallback = callback;
        }

        public void Cleanup()
        {
            successCallback = null;
        }

        public async Task InvokeLoginSuccessCallback(string data)
        {
            // Does nothing when no callback is registered or the data is null; an empty string is
            // still passed on.
            if (successCallback == null || data == null)
            {
                return;
            }

            await successCallback(data);
        }
    }
}
