// Stand-in for CommunityToolkit.Maui's EventToCommandBehavior and UserStoppedTypingBehavior. Both take the attached
// view's BindingContext, so {Binding SomeCommand} resolves against the page's view model.
using System.Reflection;
using System.Windows.Input;
using Microsoft.Maui.Controls;

namespace CommunityToolkit.Maui.Behaviors
{
    public abstract class CommandBehavior<TView> : Behavior<TView> where TView : VisualElement
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(CommandBehavior<TView>));

        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(CommandBehavior<TView>));

        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public object CommandParameter
        {
            get => GetValue(CommandParameterProperty);
            set => SetValue(CommandParameterProperty, value);
        }

        protected override void OnAttachedTo(TView bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnViewBindingContextChanged;
        }

        protected override void OnDetachingFrom(TView bindable)
        {
            bindable.BindingContextChanged -= OnViewBindingContextChanged;
            BindingContext = null;
            base.OnDetachingFrom(bindable);
        }

        void OnViewBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        /// <summary>
        /// Runs Command with CommandParameter, or with the given value when no CommandParameter is set.
        /// </summary>
        protected void ExecuteCommand(object fallbackParameter)
        {
            object parameter = CommandParameter ?? fallbackParameter;
            if (Command?.CanExecute(parameter) == true)
                Command.Execute(parameter);
        }
    }

    /// <summary>
    /// Subscribes to the event named by EventName on the attached view and runs Command each time it fires.
    /// </summary>
    public class EventToCommandBehavior : CommandBehavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));

        static readonly MethodInfo _HandlerMethod =
            typeof(EventToCommandBehavior).GetMethod(nameof(OnEventRaised), BindingFlags.Instance | BindingFlags.NonPublic);

        EventInfo _Event;
        Delegate _Handler;

        public string EventName
        {
            get => (string)GetValue(EventNameProperty);
            set => SetValue(EventNameProperty, value);
        }

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            _Event = bindable.GetType().GetRuntimeEvent(EventName ?? "")
                ?? throw new ArgumentException($"{nameof(EventToCommandBehavior)}: {bindable.GetType().Name} has no event '{EventName}'.");
            _Handler = Delegate.CreateDelegate(_Event.EventHandlerType, this, _HandlerMethod);
            _Event.AddEventHandler(bindable, _Handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _Event?.RemoveEventHandler(bindable, _Handler);
            _Event = null;
            _Handler = null;
            base.OnDetachingFrom(bindable);
        }

        void OnEventRaised(object sender, object eventArgs) => ExecuteCommand(eventArgs);
    }

    /// <summary>
    /// Runs Command (with the text as parameter) once the text has not changed for StoppedTypingTimeThreshold ms.
    /// </summary>
    public class UserStoppedTypingBehavior : CommandBehavior<InputView>
    {
        public static readonly BindableProperty StoppedTypingTimeThresholdProperty =
            BindableProperty.Create(nameof(StoppedTypingTimeThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 1000);

        public static readonly BindableProperty MinimumLengthThresholdProperty =
            BindableProperty.Create(nameof(MinimumLengthThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 0);

        public static readonly BindableProperty ShouldDismissKeyboardAutomaticallyProperty =
            BindableProperty.Create(nameof(ShouldDismissKeyboardAutomatically), typeof(bool), typeof(UserStoppedTypingBehavior), false);

        CancellationTokenSource _Pending;

        public int StoppedTypingTimeThreshold
        {
            get => (int)GetValue(StoppedTypingTimeThresholdProperty);
            set => SetValue(StoppedTypingTimeThresholdProperty, value);
        }

        public int MinimumLengthThreshold
        {
            get => (int)GetValue(MinimumLengthThresholdProperty);
            set => SetValue(MinimumLengthThresholdProperty, value);
        }

        public bool ShouldDismissKeyboardAutomatically
        {
            get => (bool)GetValue(ShouldDismissKeyboardAutomaticallyProperty);
            set => SetValue(ShouldDismissKeyboardAutomaticallyProperty, value);
        }

        protected override void OnAttachedTo(InputView bindable)
        {
            base.OnAttachedTo(bindable);
            bindable.TextChanged += OnTextChanged;
        }

        protected override void OnDetachingFrom(InputView bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            _Pending?.Cancel();
            base.OnDetachingFrom(bindable);
        }

        async void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            _Pending?.Cancel();
            var pending = _Pending = new CancellationTokenSource();
            try
            {
                await Task.Delay(StoppedTypingTimeThreshold, pending.Token);
            }
            catch (TaskCanceledException)
            {
                return;
            }

            // The await resumes on the UI thread's synchronization context where there is one.
            if ((e.NewTextValue?.Length ?? 0) < MinimumLengthThreshold)
                return;
            if (ShouldDismissKeyboardAutomatically)
                ((InputView)sender).Unfocus();
            ExecuteCommand(e.NewTextValue);
        }
    }
}
