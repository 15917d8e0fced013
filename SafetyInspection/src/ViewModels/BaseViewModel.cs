using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Quararel.Maui.Models;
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

        /// <summary>
        /// A job's due date as the app stores it and the server sends it, month-day-year, read as
        /// such whatever the device's culture; any other form is parsed in the device's culture.
        /// </summary>
        protected static DateTime ParseDueDate(string value) =>
            DateTime.TryParseExact(value, "MM-dd-yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dueDate) ? dueDate : DateTime.Parse(value);

        /// <summary>
        /// The ids of a comma-separated party selection that the shown list doesn't hold, because
        /// the search hides them; accepting the picker keeps them.
        /// </summary>
        protected static List<string> HiddenSelectedParties(string selectedIds, IEnumerable<CheckboxListItem> shown) =>
            selectedIds.Split(',').Where(s => s != "" && !shown.Any(x => x.Value == s)).ToList();

        private Task _PhotoSaveTask = Task.CompletedTask;

        /// <summary>Keeps a photo save among the pending ones, and returns it.</summary>
        protected Task TrackPhotoSave(Task save)
        {
            _PhotoSaveTask = Task.WhenAll(_PhotoSaveTask, save);
            return save;
        }

        /// <summary>
        /// Waits until every pending photo save has finished, failed ones included, also those
        /// started while waiting.
        /// </summary>
        protected async Task PhotoSavesFinished()
        {
            while (!_PhotoSaveTask.IsCompleted)
            {
                await Task.WhenAny(_PhotoSaveTask);
            }
        }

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
