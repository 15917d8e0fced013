/*
 * Final stage of the PDF pipeline. It sets the shared options' Status to Completed when the
 * adapter finishes writing, and to Failed when writing is cancelled or fails. That change
 * completes the task returned by the conversion service.
 */
using System;
using Android.Print;
using Android.Runtime;
using Java.Interop;
using Java.Lang;

namespace Quararel.Xamarin.Services.Android
{
	[Register("android/print/PdfWriteResult")]
	public class PdfWriteResultCallback : PrintDocumentAdapter.WriteResultCallback
	{
		private readonly HtmlToPdfOptions _Options;

		public PdfWriteResultCallback(HtmlToPdfOptions options, IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
		{
			_Options = options;
		}

		/// <summary>
		/// Creates the Java peer through JNI when none exists, then stores the options that the
		/// result callbacks update.
		/// </summary>
		public unsafe PdfWriteResultCallback(HtmlToPdfOptions options) : base(IntPtr.Zero, JniHandleOwnership.DoNotTransfer)
		{
			if (Handle == IntPtr.Zero)
			{
				JniObjectReference reference = JniPeerMembers.InstanceMethods.StartCreateInstance("()V", GetType(), null);
				SetHandle(reference.Handle, JniHandleOwnership.TransferLocalRef);
				JniPeerMembers.InstanceMethods.FinishCreateInstance("()V", this, null);
			}
			_Options = options;
		}

		public override void OnWriteFinished(PageRange[] pages)
		{
			base.OnWriteFinished(pages);
			_Options.Status = HtmlToPdfResult.Completed;
		}

		public override void OnWriteCancelled()
		{
			base.OnWriteCancelled();
			_Options.Status = HtmlToPdfResult.Failed;
		}

		public override void OnWriteFailed(ICharSequence error)
		{
			base.OnWriteFailed(error);
			_Options.Status = HtmlToPdfResult.Failed;
		}
	}
}
