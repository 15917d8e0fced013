using System.Collections.ObjectModel;

namespace Quararel.Maui.Behaviors;

/// <summary>
/// Provides a base implementation for behaviors that modify the properties of a view.
/// </summary>
[ContentProperty("Actions")]
public class BehaviorPropertiesBase : BehaviorBase<VisualElement>
{
    /// <summary>
    /// Identifies the Actions bindable property.
    /// </summary>
    public static readonly BindableProperty ActionsProperty =
        BindableProperty.Create(
            propertyName: "Actions",
            returnType: typeof(ObservableCollection<IAction>),
            declaringType: typeof(BehaviorPropertiesBase),
            defaultBindingMode: BindingMode.OneWay);

    /// <summary>
    /// Gets the collection of actions associated with the behavior.
    /// </summary>
    public ObservableCollection<IAction> Actions => (ObservableCollection<IAction>)GetValue(ActionsProperty);

    /// <summary>
    /// Initializes a new instance of the <see cref="BehaviorPropertiesBase"/> class.
    /// </summary>
    public BehaviorPropertiesBase()
    {
        // Set per instance so Actions is never null and no two behaviors share one collection,
        // since the property declares no default.
        SetValue(ActionsProperty, new ObservableCollection<IAction>());
    }
}
