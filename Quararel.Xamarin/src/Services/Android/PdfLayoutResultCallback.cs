/*
 * Layout stage of the PDF print pipeline. When the adapter finishes layout, this callback opens
 * the target file, creating or truncating it. It then asks the same adapter to write all pages
 * there, with a PdfWriteResultCallback reporting the final status. Cancelled or failed layout, or
 * an exception while opening the file or starting the write, sets Status to Failed, which
 * completes the conversion task.
 */
using System;
using Android.OS;
using Android.Print;
using Android.Runtime;
using Java.Interop;
using Java.IO;

namespace Quararel.Xamarin.Services.Android
{
	[Register("android/print/PdfLayoutResultCallback")]
	public class PdfLayoutResultCallback : PrintDocumentAdapter.LayoutResultCallback
	{
		/// <summary>
		/// Both must be assigned before the adapter reports layout, because OnLayoutFinished and
		/// the failure callbacks dereference them.
		/// </summary>
		public HtmlToPdfOptions Options { get; set; }
		public PrintDocumentAdapter Adapter { get; set; }

		public PdfLayoutResultCallback(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
		}

		/// <summary>
		/// When no Java peer exists yet, this creates one through JNI with the no-argument
		/// constructor and takes ownership of the returned local reference.
		/// </summary>
		public unsafe PdfLayoutResultCallback() : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle == IntPtr.Zero)
			{
				JniObjectReference reference = JniPeerMembers.InstanceMethods.StartCreateInstance("()V", GetType(), null);
				SetHandle(reference.Handle, JniHandleOwnership.TransferLocalRef);
				JniPeerMembers.InstanceMethods.FinishCreateInstance("()V", this, null);
			}
		}

		public override void OnLayoutFinished(PrintDocumentInfo info, bool changed)
		{
			try
			{
				var file = ParcelFileDescriptor.Open(new File(Options.PdfFilePath), ParcelFileMode.ReadWrite | ParcelFileMode.Create | ParcelFileMode.Truncate);
				var resultCallback = new PdfWriteResultCallback(Options);
				Adapter.OnWrite(new PageRange[] { PageRange.AllPages }, file, new CancellationSignal(), resultCallback);
			}
			catch (Exception)
			{
				Options.Status = HtmlToPdfResult.Failed;
			}

			base.OnLayoutFinished(info, changed);
		}

		public override void OnLayoutCancelled()
		{
			base.OnLayoutCancelled();
			Options.Status = HtmlToPdfResult.Failed;
		}

		public override void OnLayoutFailed(Java.Lang.ICharSequence error)
		{
			base.OnLayoutFailed(error);
			Options.Status = HtmlToPdfResult.Failed;
		}
	}
}
