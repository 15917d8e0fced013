namespace Quararel.Maui.Behaviors;

/// <summary>
/// A base-class for behaviors, to simplify their creation 
/// </summary>
public class BehaviorBase<T> : Behavior<T> where T : BindableObject
{
    /// <summary>
    /// Represents the object that this behavior is attached to.
    /// </summary>
    /// <remarks>
    /// This property is used to store a reference to the object that the behavior is attached to.
    /// It is initialized in the <see cref="OnAttachedTo(T)"/> method, where it is set to the provided bindable object.
    /// The property can be accessed within the behavior to interact with the attached object or perform certain actions.
    /// </remarks>
    public T AssociatedObject { get; private set; }

    /// <summary>
    /// Called when the behavior is attached to a bindable object.
    /// </summary>
    /// <param name="bindable">The bindable object to which the behavior is attached.</param>
    protected override void OnAttachedTo(T bindable)
    {
        base.OnAttachedTo(bindable);
        // This is assigned before the context is copied, because setting BindingContext runs the
        // override below, which reads AssociatedObject.
        AssociatedObject = bindable;

        // The context is copied only when present, so one already given to the behavior is not
        // replaced with null at attach time.
        if (bindable.BindingContext is not null)
            BindingContext = bindable.BindingContext;

        ((BindableObject)bindable).BindingContextChanged += OnBindingContextChanged;
    }

    /// <summary>
    /// Called when the behavior is detached from the associated object.
    /// </summary>
    /// <param name="bindable">The associated object.</param>
    protected override void OnDetachingFrom(T bindable)
    {
        base.OnDetachingFrom(bindable);
        ((BindableObject)bindable).BindingContextChanged -= OnBindingContextChanged;
        // Cleared after the handler is removed, so the behavior keeps no reference to a detached
        // object.
        AssociatedObject = null;
    }

    /// <summary>
    /// Called when the binding context of the associated object changes.
    /// </summary>
    /// <param name="sender">The object that triggered the event.</param>
    /// <param name="e">The event arguments.</param>
    void OnBindingContextChanged(object sender, EventArgs e)
    {
        OnBindingContextChanged();
    }

    /// <summary>
    /// Invoked when the internal binding context has been changed.
    /// </summary>
    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();

        // Mirrors the attached object's context so bindings on the behavior resolve against the
        // same source.
        BindingContext = AssociatedObject.BindingContext;
    }
}
