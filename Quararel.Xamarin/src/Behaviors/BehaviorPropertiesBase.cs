/*
 * Behavior for any VisualElement that carries a list of IAction items. Because Actions is the
 * content property, XAML can place actions directly inside the behavior. The constructor gives
 * each instance its own collection, since the bindable property's default is null.
 */
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Quararel.Xamarin.Behaviors
{
	[ContentProperty(nameof(Actions))]
	public class BehaviorPropertiesBase : BehaviorBase<VisualElement>
	{
        #region Properties

		public ObservableCollection<IAction> Actions
		{
			get { return (ObservableCollection<IAction>) GetValue(ActionsProperty); }
        }

#endregion

#region Constructor

        public BehaviorPropertiesBase()
        {
	        SetValue(ActionsProperty, new ObservableCollection<IAction>());
        }

#endregion

#region Bindable Properties

		public static readonly BindableProperty ActionsProperty = BindableProperty.Create(
			nameof(Actions), 
			typeof(ObservableCollection<IAction>),
			typeof(BehaviorPropertiesBase),
			null,
			BindingMode.OneWay);

#endregion
	}
}
