/*
 * Bindable radio button entry with value, label, RadioButtonColor and checked state; setters route
 * through SetProperty, which notifies bound views only when a value actually changes.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Quararel.Xamarin.Models.Enums;

namespace Quararel.Xamarin.Models
{
    public class RadioButtonListItem : INotifyPropertyChanged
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

        private RadioButtonColor _Color;
        public RadioButtonColor Color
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
        /// Uses object.Equals, which handles nulls and boxed values, so assigning the same value
        /// raises no event. The property name comes from CallerMemberName: assigning Label "Yes"
        /// over "No" raises PropertyChanged for "Label".
        /// </summary>
        private void SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (Equals(field, value)) return;

            field = value;
            // Assigning before raising means handlers see the new value.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
