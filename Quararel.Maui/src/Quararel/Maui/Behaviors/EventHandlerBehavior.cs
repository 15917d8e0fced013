using System.Reflection;

namespace Quararel.Maui.Behaviors;

/// <summary>
/// Runs its Actions when the attached element raises the event named by EventName
/// (e.g. a page's Appearing, a control's SignatureCleared).
/// </summary>
public class EventHandlerBehavior : BehaviorPropertiesBase
{
    public static readonly BindableProperty EventNameProperty =
        BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventHandlerBehavior), null);

    public string EventName
    {
        get => (string)GetValue(EventNameProperty);
        set => SetValue(EventNameProperty, value);
    }

    EventInfo _EventInfo;
    Delegate _Handler;

    protected override void OnAttachedTo(VisualElement bindable)
    {
        base.OnAttachedTo(bindable);
        _EventInfo = bindable.GetType().GetRuntimeEvent(EventName)
            ?? throw new ArgumentException($"EventHandlerBehavior: no event '{EventName}' on {bindable.GetType().Name}");
        MethodInfo method = typeof(EventHandlerBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent));
        _Handler = method.CreateDelegate(_EventInfo.EventHandlerType, this);
        _EventInfo.AddEventHandler(bindable, _Handler);
    }

    protected override void OnDetachingFrom(VisualElement bindable)
    {
        _EventInfo?.RemoveEventHandler(bindable, _Handler);
        _EventInfo = null;
        _Handler = null;
        base.OnDetachingFrom(bindable);
    }

    protected override void OnBindingContextChanged()
    {
        base.OnBindingContextChanged();
        foreach (var action in Actions.OfType<BindableObject>())
            SetInheritedBindingContext(action, BindingContext);
    }

    async void OnEvent(object sender, object eventArgs)
    {
        foreach (var action in Actions)
        {
            if (action is BindableObject bindable && bindable.BindingContext != BindingContext)
                SetInheritedBindingContext(bindable, BindingContext);
            await action.Execute(sender, eventArgs);
        }
    }
}
