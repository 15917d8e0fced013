/*
 * Supplies one shared DefaultStyles dictionary for the whole app.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Resources
{
    public partial class DefaultStyles : ResourceDictionary
    {
        /// <summary>
        /// Built once at type initialization; get-only, so never replaced.
        /// </summary>
        public static DefaultStyles SharedInstance { get; } = new DefaultStyles();
    }
}
