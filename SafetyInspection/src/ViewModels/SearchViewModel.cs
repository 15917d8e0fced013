/*
 * Lets the user search inspection subcategories and open one. SearchCommand checks for a network
 * and a non-empty SearchText, then LoadSubCategoriesSearch queries the rest service. It merges
 * runs of results that share a category id into one Categories entry. Choosing an entry sets
 * SelectedCategory, and that change navigates to the InspectSubCat route with the entry's fields
 * and the search text. Each time the page appears, the header image follows the job status and a
 * non-empty search is run again.
 */
using Microsoft.Extensions.DependencyInjection;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.Services.Dialogs;
using SafetyInspection.Services.Routing;
using ObdaRix.Resources;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using Splat;
using System.Threading.Tasks;
using System;
using System.Linq;
using Microsoft.Maui.Controls;

namespace SafetyInspection.ViewModels
{
    public class SearchViewModel : BaseViewModel
    {
        readonly IRestService _Service;
        private readonly IRoutingService _Routing;
        private readonly IVariables _Variables;
        private string _HeaderImg;
        private string _SearchText;
        private readonly IDialogService _DialogService;
        private subCatSearchDisplay _SelectedCategory;

        public Command CancelInspectionCommand { get; }
        public string HeaderImg { get { return _HeaderImg; } set { SetProperty(ref _HeaderImg, value); } }
        public string SearchText { get { return _SearchText; } set { SetProperty(ref _SearchText, value); } }
        public Command SearchCommand { get; }
        public ObservableCollection<subCatSearchDisplay> Categories { get; }
        public subCatSearchDisplay SelectedCategory { get { return _SelectedCategory; } set { SetProperty(ref _SelectedCategory, value); } }

        /// <summary>
        /// A null service or routing argument is taken from the locator. The dialog service and
        /// IVariables are always taken from it.
        /// </summary>
        public SearchViewModel(IRestService service, IRoutingService routing) : base(routing)
        {
            _Service = service ?? Locator.Current.GetService<IRestService>();
            _Routing = routing ?? Locator.Current.GetService<IRoutingService>();
            

            _Variables = Locator.Current.GetService<IVariables>();
            _DialogService = Locator.Current.GetService<IDialogService>();

            Categories = new ObservableCollection<subCatSearchDisplay>();

            CancelInspectionCommand = new Command(async () => await CancelInspection());
            SearchCommand = new Command(async () => await SearchInspection());
        }
        public SearchViewModel() : this(null, null)
        {

        }
        protected override async Task OnPageAppearing()
        {
            // The header image is only changed when the selected app is not EHS. Otherwise it
            // keeps its previous value.
            if (_Variables.SelectedApp != (int)ObdaRix.Models.Apps.EHS)
            {
                if (_Variables.JobStat == "online")
                {
                    HeaderImg = "obdarix_logo.png";
                }
                else
                {
                    HeaderImg = "obdarix_logo_red.png";
                }
            }
            // Runs the stored search again when the page reappears, for example after coming back
            // from InspectSubCat. It does so without the network check that SearchInspection
            // makes.
            if (SearchText != null && SearchText != "")
            {
                await LoadSubCategoriesSearch();
            }

        }
        protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            base.OnPropertyChanged(propertyName);
            // Reacts only to a non-null selection, so clearing SelectedCategory does not navigate.
            // The query passes the id, job category id, name and comment of the entry together
            // with the current search text.
            if (propertyName == nameof(SelectedCategory) && SelectedCategory != null)
            {
                await _Routing.NavigateTo($"InspectSubCat?catId={SelectedCategory.c}&jobCatId={SelectedCategory.jc}&name={SelectedCategory.cn}&comment={SelectedCategory.m}&searchText={SearchText}");
            }
        }
        private async Task CancelInspection()
        {
            await Application.Current.MainPage.Navigation.PopModalAsync();
        }
        private async Task SearchInspection()
        {
            // With no network, the method does nothing further here. The true argument is passed
            // through to HasNetwork.
            if (await _Variables.HasNetwork(true))
            {
                if (!string.IsNullOrEmpty(SearchText))
                {
                    await LoadSubCategoriesSearch();                    
                }
                else
                {
                    await _DialogService.DisplayAlert(AppResources.NotificationAlertTitle, AppResources.SearchTextValidateMsg, AppResources.BtnOkay);
                }
            }
        }
        private async Task LoadSubCategoriesSearch()
        {
            try
            {
                // When the job status is not "online", the list is neither cleared nor reloaded,
                // and the earlier results stay.
                if (_Variables.JobStat == "online")
                {
                    Categories.Clear();
                    var response = await _Service.GetSubCategoriesSearchAsync(SearchText);
                    // Categories is already cleared by this point, so an empty or null reply
                    // leaves the list empty.
                    if (response == null || !response.Any())
                    {
                        return;
                    }
                    // The loop keeps a running entry. c, jc and m take the last item of the
                    // current run, while cn and n build the name and the lines. tempC holds the
                    // previous item's c, so a change of c marks a run boundary.
                    int i = 0;
                    string c = "";
                    string jc = "";
                    string tempC = "0";
                    string cn = "";
                    string n = "";
                    string m = "";
                    foreach (var item in response)
                    {
                        // Flushes the finished run when the id changes. For items (c=1,n=A),
                        // (c=1,n=B), (c=2,n=C), the third item adds an entry with c=1 and n
                        // "A\nB", then resets cn and n.
                        if (i > 0 && tempC != item.c && cn != "" && n != "")
                        {
                            subCatSearchDisplay temp = new subCatSearchDisplay();
                            temp.c = c;
                            temp.jc = jc;
                            temp.cn = cn;
                            temp.n = n;
                            temp.m = m;
                            Categories.Add(temp);
                            cn = "";
                            n = "";
                        }
                        c = item.c;
                        jc = item.jcid;
                        m = item.cc;
                        // The category name is taken only from the first item of each run.
                        if (cn=="")
                        {
                            cn += item.cn;
                        }
                        // The names of every item in a run are joined by newlines.
                        if (n == "")
                        {
                            n += item.n;
                        }
                        else
                        {
                            n += "\n";
                            n += item.n;
                        }                        
                        tempC = item.c;
                        i++;
                        // After the last item, the run still open is added. In the example above
                        // this adds c=2 with n "C", so the three items yield two entries.
                        if(i>= response.Count)
                        {
                            subCatSearchDisplay temp = new subCatSearchDisplay();
                            temp.c = c;
                            temp.jc = jc;
                            temp.cn = cn;
                            temp.n = n;
                            temp.m = m;
                            Categories.Add(temp);
                        }                       
                    }
                }
            }
            catch { }
        }
    }

}
