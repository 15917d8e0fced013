using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using SafetyInspection.Services.Routing;

namespace SafetyInspection.ViewModels
{
    /// <summary>
    /// Base of every view model: routing, busy flag, property change and the page appearing,
    /// disappearing and back-button commands that pages bind.
    /// </summary>
    public class BaseViewModel : INotifyPropertyChanged
    {
        public BaseViewModel(IRoutingService routing)
        {
            Routing = routing ?? Splat.Locator.Current.GetService<IRoutingService>();
            PageAppearingCommand = new Command(async () => await OnPageAppearing());
            PageDisappearingCommand = new Command(async () => await OnPageDisappearing());
            BackButtonCommand = new Command<object>(async source => await OnBackButton(source ?? BackNavigationSource.Other));
        }

        protected IRoutingService Routing { get; }

        public ICommand PageAppearingCommand { get; }
        public ICommand PageDisappearingCommand { get; }
        public ICommand BackButtonCommand { get; }

        private bool _IsBusy;
        public bool IsBusy { get => _IsBusy; set => SetProperty(ref _IsBusy, value); }

        private string _Title = string.Empty;
        public string Title { get => _Title; set => SetProperty(ref _Title, value); }

        protected virtual Task OnPageAppearing() => Task.CompletedTask;

        protected virtual Task OnPageDisappearing() => Task.CompletedTask;

        /// <summary>Default back action: leave the page.</summary>
        protected virtual Task OnBackButton(object source) => Routing.GoBack();

        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;
            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
