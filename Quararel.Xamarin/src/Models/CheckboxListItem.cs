/*
 * Bindable checkbox entry holding a value, label, color and checked state; each setter goes
 * through SetProperty so bound views hear only of real changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Quararel.Xamarin.Models.Enums;

namespace Quararel.Xamarin.Models
{
    public class CheckboxListItem : INotifyPropertyChanged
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

        private CheckboxColor _Color;
        public CheckboxColor Color
        {
            get { return _Color; }
            set
            {
                SetProperty(ref _Color, value);
            }
        }

        private bool _IsChecked;
        public bool IsChecked
        {
            get { return _IsChecked; }
            set
            {
                SetProperty(ref _IsChecked, value);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares with static object.Equals, which handles nulls, so an unchanged value raises
        /// nothing. CallerMemberName supplies the calling property's name, so setting IsChecked
        /// from false to true raises PropertyChanged with "IsChecked".
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;

            field = value;
            // The field is updated before the event, so handlers read the new value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
