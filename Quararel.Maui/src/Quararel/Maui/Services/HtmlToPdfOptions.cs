/*
 * Carries the settings for one HTML-to-PDF conversion: the HTML input, the output file path and
 * page size defaults (512 by 1024 at 300 dpi). Only Status raises PropertyChanged, so a watcher
 * can follow the conversion result as it changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quararel.Maui.Services {

	public class HtmlToPdfOptions : INotifyPropertyChanged {
		public string Html
		{
			get; set;
		}

		public string PdfFilePath
		{
			get; set;
		}

		#region PageWidth Property

		public double PageWidth
		{
			get; set;
		} = 512;

		#endregion

		#region PageHeight Property

		public double PageHeight
		{
			get; set;
		} = 1024;

		#endregion

		#region PageDpi Property

		public double PageDpi
		{
			get; set;
		} = 300;

		#endregion

		#region Status Property

		private HtmlToPdfResult _Status;
		public HtmlToPdfResult Status
		{
			get
			{
				return _Status;
			}

			set
			{
				// Setting the same result again raises no event.
				if ( value == _Status ) return;
				_Status = value;
				OnPropertyChanged();
			}
		}

		#endregion

		#region INotifyPropertyChanged Implementation
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// From the Status setter, CallerMemberName fills propertyName with "Status".
		/// </summary>
		protected virtual void OnPropertyChanged( [CallerMemberName] string propertyName = "" )
		{
			PropertyChanged?.Invoke( this, new PropertyChangedEventArgs( propertyName ) );
		}

		protected bool SetProperty<T>( ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null )
		{
			// On an equal value, returns false without storing, calling onChanged or raising
			// PropertyChanged.
			if ( EqualityComparer<T>.Default.Equals( backingStore, value ) )
				return false;

			backingStore = value;

			onChanged?.Invoke();

			OnPropertyChanged( propertyName );
			return true;
		}
		#endregion
	}
}
