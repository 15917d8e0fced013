/*
 * Base for behaviors that need the element they are attached to, with bindings that resolve
 * against that element's context. Attaching stores the element, copies any existing binding
 * context and subscribes to context changes, which copy it again. Detaching unsubscribes before
 * clearing the stored element.
 */
using Xamarin.Forms;

namespace Quararel.Xamarin.Behaviors
{
	public class BehaviorBase<T> : Behavior<T> where T : BindableObject
	{
		#region Fields

		public T AssociatedObject { get; private set; }

		#endregion

		#region Lifecycle Methods

		protected override void OnAttachedTo(T bindable)
		{
			base.OnAttachedTo(bindable);

			AssociatedObject = bindable;

			if (bindable.BindingContext != null)
			{
				BindingContext = bindable.BindingContext;
			}
			bindable.BindingContextChanged += OnBindingContextChanged;
		}

		protected override void OnDetachingFrom(T bindable)
		{
			base.OnDetachingFrom(bindable);

			bindable.BindingContextChanged -= OnBindingContextChanged;

			AssociatedObject = null;
		}

		void OnBindingContextChanged(object sender, System.EventArgs e)
		{
			OnBindingContextChanged();
		}

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();
			BindingContext = AssociatedObject.BindingContext;
		}

		#endregion
	}
}
