/*
 * Input and shared state for one HTML-to-PDF conversion: the HTML, the output path, and the page
 * size and DPI. It also holds a Status that the service and the platform callbacks write to.
 * Setting Status raises PropertyChanged only when the value changes, which is how the conversion
 * task learns the result.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quararel.Xamarin.Services
{
	public class HtmlToPdfOptions : INotifyPropertyChanged
	{
		private HtmlToPdfResult _Status;
		public String Html { get; set; }
		public String PdfFilePath { get; set; }
		/// <summary>
		/// Width and height are truncated to int when the off-screen view is laid out.
		/// </summary>
		public double PageWidth { get; set; } = 512;
		public double PageHeight { get; set; } = 1024;
		public double PageDpi { get; set; } = 300;

		public HtmlToPdfResult Status
		{
			get => _Status;
			set
			{
				// A repeated status raises no event, so several Failed reports notify only once.
				if (value == _Status)
					return;
				_Status = value;
				OnPropertyChanged();
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] String propertyName = "")
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Returns false without running onChanged or notifying when the value is equal. Otherwise
		/// it stores the value, runs onChanged, then raises the event.
		/// </summary>
		protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
		{
			if (EqualityComparer<T>.Default.Equals(backingStore, value))
				return false;

			backingStore = value;
			onChanged?.Invoke();
			OnPropertyChanged(propertyName);
			return true;
		}
	}
}
