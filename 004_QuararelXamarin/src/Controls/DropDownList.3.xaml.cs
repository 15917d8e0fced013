using System.Collections;
using System.Collections.Generic;
using Quararel.Xamarin.Models;
using Xamarin.Forms;

namespace Quararel.Xamarin.Controls
{
    public partial class DropDownList : PrimaryControlBase
    {
        #region Bindable Properties

        /// <summary>
        /// Two-way, so opening or closing the list inside the control is pushed back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty IsListVisibleProperty =
            BindableProperty.Create(nameof(IsListVisible), typeof(bool), typeof(DropDownList),
                false, BindingMode.TwoWay);

        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(DropDownList),
                new List<DropDownListItem>(), BindingMode.TwoWay);

        /// <summary>
        /// Two-way, so a choice made in the list updates the bound model; changes also run a
        /// handler.
        /// </summary>
        public static readonly BindableProperty SelectedItemProperty =
            BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(DropDownList),
                null, BindingMode.TwoWay, propertyChanged: SelectedItemPropertyChanged);

        public static readonly BindableProperty ListHasUnevenRowsProperty =
            BindableProperty.Create(nameof(ListHasUnevenRows), typeof(bool), typeof(DropDownList),
                false, BindingMode.OneWay);

        /// <summary>
        /// Phone-specific item font size; a change runs a handler rather than only storing the
        /// value.
        /// </summary>
        public static readonly BindableProperty ItemFontSizePhoneProperty =
            BindableProperty.Create(nameof(ItemFontSizePhone), typeof(double), typeof(DropDownList),
                18d, BindingMode.OneWay, propertyChanged:
                ItemFontSizePhonePropertyChanged);

        public static readonly BindableProperty ItemFontSizeTabletProperty =
            BindableProperty.Create(nameof(ItemFontSizeTablet), typeof(double), typeof(DropDownList),
                28d, BindingMode.OneWay, propertyChanged:
                ItemFontSizeTabletPropertyChanged);

        /// <summary>
        /// Font size the item rows bind to, separate from the phone and tablet settings, which have
        /// change handlers of their own. Registered by string name, so only the property field is
        /// exposed here.
        /// </summary>
        public static readonly BindableProperty ItemFontSizeProperty =
            BindableProperty.Create("ItemFontSize", typeof(double), typeof(DropDownList),
                28d, BindingMode.OneWay);

        /// <summary>
        /// Matches Label.MaxLines, where -1 means the number of lines is not limited.
        /// </summary>
        public static readonly BindableProperty ItemMaxLinesProperty =
            BindableProperty.Create(nameof(ItemMaxLines), typeof(int), typeof(DropDownList),
                -1, BindingMode.OneWay);

        public static readonly BindableProperty ItemLineBreakModeProperty =
            BindableProperty.Create(nameof(ItemLineBreakMode), typeof(LineBreakMode), typeof(DropDownList),
                LineBreakMode.WordWrap, BindingMode.OneWay);

        public static readonly BindableProperty CanFilterProperty =
            BindableProperty.Create(nameof(CanFilter), typeof(bool), typeof(DropDownList),
                false, BindingMode.TwoWay);

        public static readonly BindableProperty FilterTextProperty =
            BindableProperty.Create(nameof(FilterText), typeof(string), typeof(DropDownList),
                string.Empty, BindingMode.TwoWay);

        public static readonly BindableProperty FilterCommandProperty =
            BindableProperty.Create(nameof(FilterCommand), typeof(Command), typeof(DropDownList),
                null, BindingMode.TwoWay);

        /// <summary>
        /// Changing the row height runs a handler, since the list height depends on it.
        /// </summary>
        public static readonly BindableProperty RowHeightProperty =
            BindableProperty.Create(nameof(RowHeight), typeof(int), typeof(DropDownList),
                30, BindingMode.OneWay, propertyChanged: RowHeightPropertyChanged);

        /// <summary>
        /// Auto is the default; a change runs a handler, as with row height.
        /// </summary>
        public static readonly BindableProperty VisibleItemCountProperty =
            BindableProperty.Create(nameof(VisibleItemCount), typeof(ItemCount), typeof(DropDownList),
                Models.ItemCount.Auto, BindingMode.OneWay, propertyChanged: VisibleItemCountPropertyChanged);

        /// <summary>
        /// Height for the list. It is registered by string name with one-way binding, and its
        /// default of 150 stays until it is set.
        /// </summary>
        public static readonly BindableProperty CalculatedListHeightProperty =
            BindableProperty.Create("CalculatedListHeight", typeof(int), typeof(DropDownList),
                150, BindingMode.OneWay);

        public static readonly BindableProperty DisabledMessageProperty =
            BindableProperty.Create(nameof(DisabledMessage), typeof(string), typeof(DropDownList),
                null, BindingMode.OneWay);

        public static readonly BindableProperty ShowDisabledMessageProperty =
            BindableProperty.Create(nameof(ShowDisabledMessage), typeof(bool), typeof(DropDownList),
                null, BindingMode.OneWay);

        #endregion
    }
}
