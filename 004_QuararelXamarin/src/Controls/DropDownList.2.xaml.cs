using Quararel.Xamarin.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Quararel.Xamarin.Controls {
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DropDownList : PrimaryControlBase {
		/// <summary>
		/// Named elements referenced by x:Reference exist only after InitializeComponent runs.
		/// </summary>
		public DropDownList() {
			InitializeComponent();
		}
	}
}
