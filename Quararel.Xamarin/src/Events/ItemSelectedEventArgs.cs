/*
 * Event data carrying the selected item as an untyped object.
 */
namespace Quararel.Xamarin.Events
{
    public class ItemSelectedEventArgs
    {
        public object Item { get; }

        public ItemSelectedEventArgs(object item)
        {
            Item = item;
        }
    }
}
