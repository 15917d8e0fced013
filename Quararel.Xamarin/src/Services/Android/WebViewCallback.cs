/*
 * Client for the off-screen conversion web view. Once the HTML finishes loading, it schedules
 * printing on the main thread. There it builds A4 attributes at the options' DPI with no margins,
 * creates the view's print adapter and starts layout with a PdfLayoutResultCallback, which carries
 * on into the write stage. Load errors, HTTP errors, an SDK level below 19 or any exception set
 * Status to Failed.
 */
using System;
using Android.OS;
using Android.Print;
using Android.Runtime;
using Android.Webkit;
using Device = Xamarin.Forms.Device;

namespace Quararel.Xamarin.Services.Android
{
	public class WebViewCallback : WebViewClient
	{
		private readonly HtmlToPdfOptions _Options;
		/// <summary>
		/// Set on the first OnPageFinished so that a repeated notification cannot start a second
		/// print.
		/// </summary>
		private bool _IsComplete = false;

		public WebViewCallback(HtmlToPdfOptions options)
		{
			_Options = options;
		}

		public override bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request)
		{
			// Returning false lets the web view handle every navigation itself instead of passing
			// it elsewhere.
			return false;
		}

		public override void OnPageFinished(WebView view, string url)
		{
			if (_IsComplete == false)
			{
				_IsComplete = true;
				Device.BeginInvokeOnMainThread(() => OnPageLoaded(view));
			}
		}

		private void OnPageLoaded(WebView view)
		{
			try
			{
				if ((int)Build.VERSION.SdkInt >= 19)
				{
					var builder = new PrintAttributes.Builder();
					builder.SetMediaSize(PrintAttributes.MediaSize.IsoA4);
					// Both axes use PageDpi, truncated by the cast, so 300.7 becomes 300.
					builder.SetResolution(new PrintAttributes.Resolution("pdf", "pdf", (int)_Options.PageDpi, (int)_Options.PageDpi));
					builder.SetMinMargins(PrintAttributes.Margins.NoMargins);
					var attributes = builder.Build();
					var printAdapter = view.CreatePrintDocumentAdapter(_Options.PdfFilePath);
					var layoutResult = new PdfLayoutResultCallback
					{
						Adapter = printAdapter,
						Options = _Options,
					};
					// The layout callback receives the outcome and starts the write, so nothing
					// more happens here.
					printAdapter.OnLayout(null, attributes, null, layoutResult, null);
				}
				else
				{
					_Options.Status = HtmlToPdfResult.Failed;
				}
			}
			catch (Exception)
			{
				_Options.Status = HtmlToPdfResult.Failed;
			}
		}

		public override void OnReceivedError(WebView view, [GeneratedEnum] ClientError errorCode, string description, string failingUrl)
		{
			base.OnReceivedError(view, errorCode, description, failingUrl);
			_Options.Status = HtmlToPdfResult.Failed;
		}

		public override void OnReceivedHttpError(WebView view, IWebResourceRequest request, WebResourceResponse errorResponse)
		{
			base.OnReceivedHttpError(view, request, errorResponse);
			_Options.Status = HtmlToPdfResult.Failed;
		}
	}
}
