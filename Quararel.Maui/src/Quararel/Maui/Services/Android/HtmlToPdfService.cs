/*
 * Renders an HTML string to a PDF file by loading it into an off-screen Android WebView and
 * driving the platform print adapter through a chain of callbacks. Convert returns a task tied to
 * the options object's Status, and the first Status change after the reset to Unknown completes
 * it. WebViewCallback waits for the page to finish, then starts layout on the main thread.
 * PdfLayoutResultCallback opens the target file and starts the write, and PdfWriteResultCallback
 * sets Completed on success. Any failure or cancellation along the way sets Failed, which ends the
 * task the same way.
 */
using Android.Content;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Print;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Java.Interop;
using Java.IO;
using Microsoft.Maui.Controls;

namespace Quararel.Maui.Services.Android;

public class HtmlToPdfService : IHtmlToPdfService
{
    public Task<HtmlToPdfResult> Convert(HtmlToPdfOptions options)
    {
        var taskSource = new TaskCompletionSource<HtmlToPdfResult>();
        // Status is reset before the handler below is attached, so the reset itself cannot
        // complete the task.
        options.Status = HtmlToPdfResult.Unknown;

        options.PropertyChanged += (s, e) =>
        {
            if (e.PropertyName == nameof(options.Status))
            {
                // TrySetResult keeps only the first outcome, so later Status changes, such as a
                // Failed after Completed, do not alter the task.
                taskSource.TrySetResult(options.Status);
            }
        };

        try
        {
            var webview = new global::Android.Webkit.WebView(global::Android.App.Application.Context)
            {
                Settings = { JavaScriptEnabled = true },
                DrawingCacheEnabled = true
            };
            webview.SetLayerType(LayerType.Software, null);
            // Page width and height are cast to int, so fractional sizes are truncated; for
            // example, 595.9 becomes 595.
            webview.Layout(0, 0, (int)options.PageWidth, (int)options.PageHeight);
            webview.LoadDataWithBaseURL(null, options.Html, "text/HTML", "UTF-8", null);
            webview.SetWebViewClient(new WebViewCallback(options));
        }
        catch
        {
            // A synchronous setup failure sets Failed, which completes the task through the
            // handler before it is returned.
            options.Status = HtmlToPdfResult.Failed;
        }
        return taskSource.Task;
    }
}

public class WebViewCallback : WebViewClient
{
    private readonly HtmlToPdfOptions _Options;
    /// <summary>
    /// Set on the first OnPageFinished so that repeated finish events start the print pipeline only
    /// once.
    /// </summary>
    private bool _IsComplete;

    public WebViewCallback(HtmlToPdfOptions options) => _Options = options;

    public override bool ShouldOverrideUrlLoading(global::Android.Webkit.WebView? view, IWebResourceRequest? request) => false;

    public override void OnPageFinished(global::Android.Webkit.WebView? view, string? url)
    {
        if (!_IsComplete)
        {
            _IsComplete = true;
            // Printing is posted to the main thread rather than run inside the WebView callback.
            Device.BeginInvokeOnMainThread(() => OnPageLoaded(view));
        }
    }

    private void OnPageLoaded(global::Android.Webkit.WebView? view)
    {
        try
        {
            // The print adapter path needs API level 19 or higher, and older devices report Failed
            // without trying.
            if ((int)global::Android.OS.Build.VERSION.SdkInt >= 19)
            {
                var printAttrs = new PrintAttributes.Builder();
                printAttrs.SetMediaSize(PrintAttributes.MediaSize.IsoA4);
                printAttrs.SetResolution(new PrintAttributes.Resolution("pdf", "pdf", (int)_Options.PageDpi, (int)_Options.PageDpi));
                printAttrs.SetMinMargins(PrintAttributes.Margins.NoMargins);
                var printAttributes = printAttrs.Build();
                // The PDF file path is passed as the print document name; the output file itself
                // is opened later in the layout callback.
                var adapter = view!.CreatePrintDocumentAdapter(_Options.PdfFilePath);
                var layoutResultCallback = new PdfLayoutResultCallback();
                layoutResultCallback.Adapter = adapter;
                layoutResultCallback.Options = _Options;
                // Layout runs with no previous attributes, cancellation signal or extras. Its
                // outcome arrives in PdfLayoutResultCallback, which needs Adapter and Options set
                // before this call.
                adapter.OnLayout(null, printAttributes, null, layoutResultCallback, null);
            }
            else
            {
                _Options.Status = HtmlToPdfResult.Failed;
            }
        }
        catch
        {
            _Options.Status = HtmlToPdfResult.Failed;
        }
    }

    public override void OnReceivedError(global::Android.Webkit.WebView? view, [GeneratedEnum] ClientError errorCode, string? description, string? failingUrl)
    {
        base.OnReceivedError(view, errorCode, description, failingUrl);
        _Options.Status = HtmlToPdfResult.Failed;
    }

    public override void OnReceivedHttpError(global::Android.Webkit.WebView? view, IWebResourceRequest? request, WebResourceResponse? errorResponse)
    {
        base.OnReceivedHttpError(view, request, errorResponse);
        _Options.Status = HtmlToPdfResult.Failed;
    }
}

/// <summary>
/// The Register attribute fixes the Java class name of this callback's peer.
/// </summary>
[Register("android/print/PdfLayoutResultCallback")]
public class PdfLayoutResultCallback : PrintDocumentAdapter.LayoutResultCallback
{
    public HtmlToPdfOptions? Options { get; set; }
    public PrintDocumentAdapter? Adapter { get; set; }

    public PdfLayoutResultCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
    }

    /// <summary>
    /// When no Java object is supplied, creates one through its no-argument Java constructor and
    /// takes ownership of the returned local reference.
    /// </summary>
    public PdfLayoutResultCallback() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        if (Handle == IntPtr.Zero)
        {
            unsafe
            {
                JniObjectReference reference = JniPeerMembers.InstanceMethods.StartCreateInstance("()V", GetType(), null);
                SetHandle(reference.Handle, JniHandleOwnership.TransferLocalRef);
                JniPeerMembers.InstanceMethods.FinishCreateInstance("()V", this, null);
            }
        }
    }

    public override void OnLayoutFinished(PrintDocumentInfo? info, bool changed)
    {
        try
        {
            // Create and Truncate make sure the file exists and is empty before writing, replacing
            // any earlier content at that path.
            var pfd = ParcelFileDescriptor.Open(new Java.IO.File(Options!.PdfFilePath), ParcelFileMode.ReadWrite | ParcelFileMode.Create | ParcelFileMode.Truncate);
            var writeResultCallback = new PdfWriteResultCallback(Options!);
            // Writes every page, and the write callback, not this method, decides between
            // Completed and Failed.
            Adapter!.OnWrite([PageRange.AllPages], pfd, new CancellationSignal(), writeResultCallback);
        }
        catch (Exception)
        {
            Options!.Status = HtmlToPdfResult.Failed;
        }

        base.OnLayoutFinished(info, changed);
    }

    public override void OnLayoutCancelled()
    {
        base.OnLayoutCancelled();
        Options!.Status = HtmlToPdfResult.Failed;
    }

    public override void OnLayoutFailed(Java.Lang.ICharSequence? error)
    {
        base.OnLayoutFailed(error);
        Options!.Status = HtmlToPdfResult.Failed;
    }
}

[Register("android/print/PdfWriteResult")]
public class PdfWriteResultCallback : PrintDocumentAdapter.WriteResultCallback
{
    private readonly HtmlToPdfOptions _Options;

    public PdfWriteResultCallback(HtmlToPdfOptions options, IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
    {
        _Options = options;
    }

    public PdfWriteResultCallback(HtmlToPdfOptions options) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
    {
        if (Handle == IntPtr.Zero)
        {
            unsafe
            {
                JniObjectReference reference = JniPeerMembers.InstanceMethods.StartCreateInstance("()V", GetType(), null);
                SetHandle(reference.Handle, JniHandleOwnership.TransferLocalRef);
                JniPeerMembers.InstanceMethods.FinishCreateInstance("()V", this, null);
            }
        }
        _Options = options;
    }

    public override void OnWriteFinished(PageRange[]? pages)
    {
        base.OnWriteFinished(pages);
        // The only place that sets Completed, ending Convert's task successfully.
        _Options.Status = HtmlToPdfResult.Completed;
    }

    public override void OnWriteCancelled()
    {
        base.OnWriteCancelled();
        _Options.Status = HtmlToPdfResult.Failed;
    }

    public override void OnWriteFailed(Java.Lang.ICharSequence? error)
    {
        base.OnWriteFailed(error);
        _Options.Status = HtmlToPdfResult.Failed;
    }
}
