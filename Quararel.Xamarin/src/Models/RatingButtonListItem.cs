/*
 * Bindable rating button entry with value, label and selection flag, notifying views through
 * SetProperty when any of them changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Quararel.Xamarin.Models
{
    public class RatingButtonListItem : INotifyPropertyChanged
    {
        private string _Value;
        public string Value
        {
            get { return _Value; }
            set
            {
                SetProperty(ref _Value, value);
            }
        }

        private string _Label;
        public string Label
        {
            get { return _Label; }
            set
            {
                SetProperty(ref _Label, value);
            }
        }

        private bool _IsSelected;
        public bool IsSelected
        {
            get { return _IsSelected; }
            set
            {
                SetProperty(ref _IsSelected, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No event fires when the new value equals the old one by object.Equals; otherwise the
        /// field is set first and PropertyChanged carries the calling property's name, such as
        /// "IsSelected".
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;

            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
