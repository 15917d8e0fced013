/*
 * Starts an Android HTML-to-PDF conversion and returns a task that completes with the first Status
 * change on the options. It builds an off-screen, software-rendered WebView sized to the page
 * dimensions, loads the HTML and attaches a WebViewCallback that drives printing. Any exception
 * during setup sets Status to Failed.
 */
using System;
using System.Threading.Tasks;
using Android.Views;
using Android.Webkit;
using Quararel.Xamarin.Services.Android;

namespace Quararel.Xamarin.Services.Android
{
	public class HtmlToPdfService : IHtmlToPdfService
	{
		public Task<HtmlToPdfResult> Convert(HtmlToPdfOptions options)
		{
			var taskSource = new TaskCompletionSource<HtmlToPdfResult>();
			// Reset before subscribing, so the reset itself cannot complete this task.
			options.Status = HtmlToPdfResult.Unknown;

			options.PropertyChanged += (s, e) =>
			{
				if (e.PropertyName == "Status")
				{
					// TrySetResult keeps only the first status reported; later changes are
					// ignored.
					taskSource.TrySetResult(options.Status);
				}
			};

			try
			{
				var mWebView = new WebView(global::Android.App.Application.Context)
				{
					Settings = { JavaScriptEnabled = true },
				};

				mWebView.DrawingCacheEnabled = true;

				mWebView.SetLayerType(LayerType.Software, null);

				mWebView.Layout(0, 0, (int)options.PageWidth, (int)options.PageHeight);

				mWebView.LoadDataWithBaseURL(null, options.Html, "text/HTML", "UTF-8", null);

				mWebView.SetWebViewClient(new WebViewCallback(options));
			}
			catch (Exception)
			{
				options.Status = HtmlToPdfResult.Failed;
			}

			return taskSource.Task;
		}
	}
}
