/*
 * Shows one stored inspection for viewing and editing: its header, tappable image attachments,
 * recorded location points drawn on maps, audio and video players, and a checklist grouped by
 * sequence. The main constructor loads the inspection through InspectDBController using the static
 * InspectObservationVM.InspectionId, sets which controls are visible from the record's Status and
 * InspectionStatus, and then builds each attachment section in code. A section is rebuilt from the
 * database after one of its items is deleted. Finishing and one of the save paths ask for
 * confirmation in a popup and then write through SubmitInspectionService and InspectDBController.
 * Other pages are reached by sending a PushMessage through WeakReferenceMessenger, and much of the
 * working data lives in static members of InspectObservationVM that these methods read and
 * overwrite.
 */
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Maps;
using Newtonsoft.Json;
using SafetyInspection.Controllers;
using SafetyInspection.Custom_Classes;
using SafetyInspection.Helpers;
using SafetyInspection.Models;
using SafetyInspection.Services;
using SafetyInspection.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Xml.Linq;
using Map = Microsoft.Maui.Controls.Maps.Map;
using Pin = Microsoft.Maui.Controls.Maps.Pin;
namespace SafetyInspection.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class InspectObservationPage : ContentPage
{
    #region Variables
    List<InspectionCheckListVM> conditionsCheckList { get; set; }
    List<InspectionCheckListVM> predefinedList { get; set; }
    /// <summary>
    /// Integer ids parsed from the ClassId of checkboxes, added when a box is ticked and removed
    /// when it is cleared by OnCheckedChanged.
    /// </summary>
    List<int> selectedConditions { get; set; } = new List<int>();
    List<Picker> pickerList { get; set; }
    public ObservableCollection<ImagesFiles> selectedImages { get; set; } = new ObservableCollection<ImagesFiles>();
    /// <summary>
    /// The record loaded in the main constructor; the load, delete and status checks below all read
    /// its Id and Status.
    /// </summary>
    public InspectionVM inspection { get; set; }
    /// <summary>
    /// Filled by LoadImages and replaced with a fresh list on each reload, like the three lists
    /// below it.
    /// </summary>
    public List<ImagesFiles> images { get; set; }
    /// <summary>
    /// Location points read by LoadSync; each entry's desc holds the coordinate text parsed for its
    /// map.
    /// </summary>
    public List<ImagesFiles> syncimages { get; set; }
    public List<ImagesFiles> syncAudios { get; set; }
    public List<ImagesFiles> syncvideos { get; set; }
    List<dynamic> criticalities { get; set; }
    /// <summary>
    /// Starts as null; referencMinus_Tapped reads its projectReferenceId and Id.
    /// </summary>
    public InspectionVM modalInspection { get; set; } = null;
    /// <summary>
    /// Replaced with a new popup, carrying its result callback, each time finishing or saving is
    /// requested.
    /// </summary>
    private EditInspection editInspectionPopupPageObj;
    private SaveInspection saveInspectionPopupPageObj;
    /// <summary>
    /// A separate instance from the one the main constructor sets as BindingContext.
    /// </summary>
    private InspectObservationVMNew observationVM;
    /// <summary>
    /// Gate for swipe handling: false for one second after a swipe starts, so swipes in that second
    /// are ignored.
    /// </summary>
    private bool _isNotBusy = true;
    #endregion
    #region Constructors
    /// <summary>
    /// Only builds the XAML controls; the inspection and attachment lists stay unset because no
    /// load method runs here.
    /// </summary>
    public InspectObservationPage()
    {

        InitializeComponent();

    }
    /// <summary>
    /// Everything is read before the constructor returns: LoadImages and LoadSync are async void
    /// but contain no await, so they also finish synchronously.
    /// </summary>
    public InspectObservationPage(string NotePath = null)
    {
        InitializeComponent();
        this.editInspectionPopupPageObj = new EditInspection();
        this.saveInspectionPopupPageObj = new SaveInspection();
        this.observationVM = new InspectObservationVMNew();
        lbl_title.Text = "Edit Inspection";
        // One view model is set as the context of the page and of four pickers, so they all bind
        // to the same instance.
        InspectObservationVMNew vm = new InspectObservationVMNew();
        this.BindingContext = vm;
        this.pickerDropDown.BindingContext = vm;
        this.pickerLocation.BindingContext = vm;
        this.conditionsDropDown.BindingContext = vm;
        this.pickerSorting.BindingContext = vm;
        this.imgCO.IsVisible = false;
        // The id comes from static state, so InspectObservationVM.InspectionId must be set before
        // this page is constructed.
        inspection = new InspectDBController().GetObservationInspectionById(InspectObservationVM.InspectionId);
        criticalities = new InspectDBController().GetCriticalities(inspection.InspectionTypeId);
        InspectionTypeDTO inspectionType = new InspectDBController().GetInspectionTypeById(inspection.InspectionTypeId);
        bool isRequired1 = false, isRequired2 = false;
        // With a type id on the record, the mandatory flags come from the type read just above;
        // otherwise from the shared InspectObservationVM.Inspection's type, each compared to
        // StaticData.TRUE as an int.
        if (inspection.InspectionTypeId != null)
        {
            isRequired1 = inspectionType.Group1IsMandatory == (int)StaticData.TRUE;
            isRequired2 = inspectionType.Group2IsMandatory == (int)StaticData.TRUE;

        }
        else
        {
            isRequired1 = InspectObservationVM.Inspection.inspectionType.Group1IsMandatory == (int)StaticData.TRUE;
            isRequired2 = InspectObservationVM.Inspection.inspectionType.Group2IsMandatory == (int)StaticData.TRUE;
        }

        // Two different fields decide visibility: InspectionStatus "Draft" shows Finish, then
        // Status "Completed" or "Send" disables the header and hides Finish again. Example:
        // InspectionStatus "Draft" with Status "Send" ends with Finish hidden, the header disabled
        // and the add-checklist button hidden.
        btnFinishInspection.IsVisible = (inspection.InspectionStatus == "Draft");
        if (inspection.Status.Equals("Completed") || inspection.Status.Equals("Send"))
        {
            header_section.IsEnabled = false;
            btnFinishInspection.IsVisible = false;
            if (inspection.Status.Equals("Send"))
            {
                btnAddCheckList.IsVisible = false;
            }
        }

        selHeader.IsVisible = true;

        lblJobName.Text = inspection.JobName;
        lblInspectionType.Text = inspection.InspectionType;
        // Each loader queries the database by inspection.Id and clears its own container first, so
        // the order of these calls does not affect the result.
        LoadImages();
        LoadSync();
        LoadSyncAudios();
        LoadSyncVideos();
        LoadCheckList();





    }
    #endregion


    #region Private Functions
    private async void InitializeViewModels()
    {
    }

    /// <summary>
    /// Turns the flat checklist rows into one display model per distinct Sequence. Example: rows A
    /// and B with Sequence "1" and row C with Sequence "2" give two models; the first lists A's and
    /// B's descriptions as children and the second lists only C's.
    /// </summary>
    void LoadCheckList()
    {
        // An Id above zero means a stored record; otherwise only the overview frame is shown.
        if (inspection != null && inspection.Id > 0)
        {
            inspection.checkList = new InspectDBController().GetCheckList(inspection.Id);
            if (inspection.checkList.Count > 0)
            {
                CheckList_Frame.IsVisible = true;
                Overview_Frame.IsVisible = false;
                // Records each Sequence once it has been handled, so later rows of the same
                // sequence are skipped by the outer loop after being gathered by the inner
                // queries; the first row of a sequence supplies criticality, Status and
                // InspectionId.
                List<string> addedSequence = new List<string>();
                foreach (var item in inspection.checkList)
                {
                    if (!addedSequence.Contains(item.Sequence))
                    {
                        InspectionObservationModel inspModel = new InspectionObservationModel();
                        inspModel.criticality = item.criticality;
                        inspModel.Sequence = item.Sequence;
                        // The header's Description carries the sequence text, while the row's own
                        // description becomes the Title of the first child.
                        inspModel.Description = item.Sequence;
                        inspModel.Status = item.Status;
                        inspModel.InspectionId = item.InspectionId;
                        var inspObsModel = new InspectionObservationModel();
                        inspObsModel.Title = item.Description;
                        inspObsModel.Description = "";
                        inspModel.iientsnormal.Add(inspObsModel);
                        // The criticality is converted to Int16 and looked up as a colour for the
                        // whole group.
                        inspModel.Color = new InspectDBController().FindColorHex(Convert.ToInt16(item.criticality));
                        inspModel.LeftOffset = 2;
                        // The other rows of the same sequence, excluding this row by reference,
                        // become further children with empty descriptions.
                        inspection.checkList.Where(s => s.Sequence == item.Sequence && s != item).ToList().ForEach(s => inspModel.iientsnormal.Add(new InspectionObservationModel { Title = s.Description, Description = "" }));
                        // Every row of the sequence, including this one, contributes its
                        // non-compliances. Each becomes a model copying the header's values, with
                        // only Status, MSID and Created taken from the non-compliance.
                        // iientsnormal and NonCompliances are assigned the header's own
                        // collections, so every entry refers to the same lists as the header.
                        inspection.checkList.Where(s => s.Sequence == item.Sequence).ToList().ForEach(data => data.NonCompliances.ToList().ForEach(s => inspModel.NonCompliances.Add(new InspectionObservationModel
                        {
                            Id = inspModel.Id,
                            Title = inspModel.Title,
                            Description = inspModel.Description,
                            Sequence = inspModel.Sequence,
                            IsSub = inspModel.IsSub,
                            Color = inspModel.Color,
                            Status = s.Status,
                            facility_id = inspModel.facility_id,
                            facility_option = inspModel.facility_option,
                            facility_name = inspModel.facility_name,
                            criticality = inspModel.criticality,
                            ParentId = inspModel.ParentId,
                            iientsnormal = inspModel.iientsnormal,
                            LeftOffset = inspModel.LeftOffset,
                            InspectionId = inspModel.InspectionId,
                            MSID = s.MSID,
                            NonCompliances = inspModel.NonCompliances,
                            Created = s.Created,
                        })));
                        // A group is shown only when its NoOfInspections is 1. The first shown
                        // group creates the ObservableCollection and later ones are appended; the
                        // cast relies on ItemsSource having been set here or reset to null, as
                        // changeTemplate does.
                        if (inspModel.NoOfInspections == 1)
                        {
                            if (chklistSwipeView.ItemsSource == null)
                            {
                                chklistSwipeView.ItemsSource = new ObservableCollection<InspectionObservationModel>(new List<InspectionObservationModel> { inspModel });
                            }
                            else
                            {
                                ((ObservableCollection<InspectionObservationModel>)chklistSwipeView.ItemsSource).Add(inspModel);
                            }
                        }
                        addedSequence.Add(item.Sequence);
                    }
                }
            }
            else
            {
                CheckList_Frame.IsVisible = false;
                Overview_Frame.IsVisible = true;
            }
        }
        else
        {
            CheckList_Frame.IsVisible = false;
            Overview_Frame.IsVisible = true;
        }
        // Placed after both branches so the button is hidden for locked records even when the
        // checklist is empty.
        if (inspection.Status.Equals("Completed") || inspection.Status.Equals("Send"))
        {
            btnAddCheckList.IsVisible = false;
        }

    }
    #endregion






    private void OnCheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        CheckBox cb = (CheckBox)sender;
        // ClassId must hold an integer id; a box whose ClassId does not parse is ignored.
        // List.Remove drops only the first matching id, so ticking "12" gives [12] and clearing it
        // gives [].
        var success = int.TryParse(cb.ClassId, out int gp_id);
        if (success)
        {
            if (e.Value == true)
            {
                selectedConditions.Add(gp_id);
            }
            else
            {
                selectedConditions.Remove(gp_id);
            }
        }
    }

    private async void LoadImages()
    {
        // Cleared first so an inspection with no images leaves the section empty.
        imagesStack.Content = null;
        images = new InspectDBController().GetImages("image", inspection.Id);

        if (images.Count > 0)
        {
            Grid grid = new Grid();
            // One Auto row per image; the image and its delete button are then placed in the same
            // cell, so the button overlays the image's top right corner through its End alignment
            // and negative left margin.
            for (int i = 0; i < images.Count; i++)
            {
                RowDefinition rw = new RowDefinition();
                rw.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rw);
            }
            var x = 0;
            foreach (var item in images)
            {
                string imgpath = item.file;
                Image img = new Image();
                img.Source = ImageSource.FromFile(@imgpath);
                var tapGestureRecognizer = new TapGestureRecognizer();
                // Each iteration gets its own foreach variable, so every tap and delete handler
                // uses its own item's file and guid.
                tapGestureRecognizer.Tapped += (sender, e) => ImageAppear(item.file);
                img.GestureRecognizers.Add(tapGestureRecognizer);
                img.Aspect = Aspect.AspectFill;
                // On iOS the width is fixed at 200; elsewhere it is the display width in pixels
                // divided by 1.5, so a 1080 pixel wide screen requests 720.
                if (DeviceInfo.Platform == DevicePlatform.iOS)
                    img.WidthRequest = 200;
                else
                    img.WidthRequest = ((DeviceDisplay.Current.MainDisplayInfo.Width) / 1.5);

                grid.Add(img, 0, x);
                Button delbutton = new Button();
                delbutton.ClassId = item.guid;
                delbutton.ImageSource = "deleteicon.png";
                delbutton.BackgroundColor = Color.FromHex("#ffffff");
                delbutton.WidthRequest = 40;
                delbutton.VerticalOptions = LayoutOptions.Start;
                delbutton.CornerRadius = 19;
                delbutton.Margin = new Thickness(-30, 10, 10, 10);
                delbutton.HorizontalOptions = LayoutOptions.End;
                delbutton.Clicked += (sender, e) => DelImage(item.guid);
                // Locked records keep their images visible but cannot delete them.
                if (inspection.Status.Equals("Completed") || inspection.Status.Equals("Send"))
                {
                    delbutton.IsVisible = false;
                }
                grid.Add(delbutton, 0, x);
                x += 1;
            }
            imagesStack.Content = grid;

        }
    }
    /// <summary>
    /// Opens the full-size overlay for the tapped file; CloseAppear hides it again.
    /// </summary>
    void ImageAppear(string file)
    {
        ImageDisplay.IsVisible = true;
        ImgView.Source = ImageSource.FromFile(@file);
    }
    /// <summary>
    /// Shared by image and audio delete buttons. After confirmation the entry is deleted by guid,
    /// and a return of -1 is treated as failure.
    /// </summary>
    async void DelImage(string guid)
    {

        bool result = await Shell.Current.DisplayAlert("Alert", "Are you sure you want to delete this image ?", "Yes", "No");
        if (result)
        {
            var x = new InspectDBController().DeleteImageOrSignature(guid);
            if (x != -1)
            {
                // InspectObservationVM.Modal picks which observation category of the shared
                // inspection is reloaded; any other value skips the reload and goes straight to
                // LoadImages.
                switch (InspectObservationVM.Modal)
                {
                    case "Unsatisfactory Modal":
                        InspectObservationVM.Inspection.iientsnormal = new InspectDBController().GetInspctionObservation(StaticData.NonSatisfactory, InspectObservationVM.Inspection.Id);
                        // Images are cleared on every observation first, so those without an
                        // AttachmentPath end with none and those with one get a freshly read list.
                        InspectObservationVM.Inspection.iientsnormal.ForEach(a => a.Images = null);
                        InspectObservationVM.Inspection.iientsnormal.Where(i => i.AttachmentPath != null).ToList().ForEach(a => a.Images = new InspectDBController().GetAiientImages(a.Id));
                        break;
                    case "Plant Modal":
                        InspectObservationVM.Inspection.iientsplant = new InspectDBController().GetInspctionObservation(StaticData.Plant, InspectObservationVM.Inspection.Id);
                        InspectObservationVM.Inspection.iientsplant.ForEach(a => a.Images = null);
                        InspectObservationVM.Inspection.iientsplant.Where(i => i.AttachmentPath != null).ToList().ForEach(a => a.Images = new InspectDBController().GetAiientImages(a.Id));
                        break;

                    case "Environmental Modal":
                        InspectObservationVM.Inspection.iientsenvironmental = new InspectDBController().GetInspctionObservation(StaticData.Environmental, InspectObservationVM.Inspection.Id);
                        InspectObservationVM.Inspection.iientsenvironmental.ForEach(a => a.Images = null);
                        InspectObservationVM.Inspection.iientsenvironmental.Where(i => i.AttachmentPath != null).ToList().ForEach(a => a.Images = new InspectDBController().GetAiientImages(a.Id));

                        break;
                    case "House Keeping Modal":
                        InspectObservationVM.Inspection.iientshouse_keeping = new InspectDBController().GetInspctionObservation(StaticData.House_Keeping, InspectObservationVM.Inspection.Id);
                        InspectObservationVM.Inspection.iientshouse_keeping.ForEach(a => a.Images = null);
                        InspectObservationVM.Inspection.iientshouse_keeping.Where(i => i.AttachmentPath != null).ToList().ForEach(a => a.Images = new InspectDBController().GetAiientImages(a.Id));
                        break;
                    case "PPE Modal":
                        InspectObservationVM.Inspection.iientsppe = new InspectDBController().GetInspctionObservation(StaticData.PPE, InspectObservationVM.Inspection.Id);
                        InspectObservationVM.Inspection.iientsppe.ForEach(a => a.Images = null);
                        InspectObservationVM.Inspection.iientsppe.Where(i => i.AttachmentPath != null).ToList().ForEach(a => a.Images = new InspectDBController().GetAiientImages(a.Id));
                        break;
                    case "Positive Observation Modal":
                        InspectObservationVM.Inspection.positiveObs = new InspectDBController().GetInspctionObservation(StaticData.POSITIVE_OBSERVATION, InspectObservationVM.Inspection.Id);
                        InspectObservationVM.Inspection.positiveObs.ForEach(a => a.Images = null);
                        InspectObservationVM.Inspection.positiveObs.Where(i => i.AttachmentPath != null).ToList().ForEach(a => a.Images = new InspectDBController().GetAiientImages(a.Id));
                        break;
                }
                LoadImages();
            }
            else
            {
                ShowAlert_Info_Error("Error Was not Deleted");
            }
        }
    }
    void CloseAppear(object sender, EventArgs e)
    {
        ImageDisplay.IsVisible = false;
    }




    private async void LoadSync()
    {
        rec.Children.Clear();
        syncimages = new InspectDBController().GetSync(inspection.Id);
        if (syncimages.Count > 0)
        {
            Grid grid = new Grid();
            // Three rows are reserved per point: the label row, the map row and a third row that
            // receives no view.
            for (int i = 0; i < syncimages.Count * 3; i++)
            {
                RowDefinition rw = new RowDefinition();
                rw.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rw);
            }
            // x is the running grid row. Each point advances it over three rows.
            var x = 0;
            foreach (var item in syncimages)
            {
                // The label carries the point's file in Name and its coordinate text as Text.
                NameLabel lablename = new NameLabel();
                lablename.Name = item.file;

                lablename.Text = item.desc;
                grid.Add(lablename, 0, x);

                Grid gridd = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } } };
                var stackLayout = new Microsoft.Maui.Controls.StackLayout
                {
                    Orientation = Microsoft.Maui.Controls.StackOrientation.Vertical,
                    HorizontalOptions = LayoutOptions.Fill,
                    Spacing = 10
                };
                if (!string.IsNullOrEmpty(item.desc))
                {
                    gridd.Add(lablename);
                }
                grid.Add(stackLayout, 0, x);
                x += 1;
                Grid real = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star } } };
                var stackLayoutt = new Microsoft.Maui.Controls.StackLayout
                {
                    Orientation = Microsoft.Maui.Controls.StackOrientation.Horizontal,
                    HorizontalOptions = LayoutOptions.Start
                };
                Map map = new Map();
                map.IsShowingUser = false;
                map.WidthRequest = 200;
                map.HeightRequest = 200;
                map.ZoomLevel = 17;
                stackLayoutt.Children.Clear();
                map.RemoveLogoAndAttributionTouch();
                // The coordinate text in desc is parsed into a pair used as latitude then
                // longitude for both the pin and the map's centre.
                Tuple<double, double> cord = CommonMethods.GetCoordinatesfromString(item.desc);
                Location location = new Location(cord.Item1, cord.Item2);
                Pin pin = new Pin
                {
                    Location = location,
                    IsDraggable = false
                };
                map.Pins.Add(pin);
                // Centres the map on the point with a 50 km radius; the pin cannot be dragged, so
                // the stored location is display only.
                MapSpan mapSpan = MapSpan.FromCenterAndRadius(
                    new Location(cord.Item1, cord.Item2), Distance.FromKilometers(50));
                map.MoveToRegion(mapSpan);

                stackLayoutt.Add(map);

                real.Add(stackLayoutt, 0, 0);
                grid.Add(real, 0, x);
                x += 1;



                // Sets the same border colour on the shared imageFrame for each point.
                imageFrame.BorderColor = Color.FromHex("#B2B2B5");
                x += 1;
            }
            rec.Add(grid);
        }
        else
        {
            rec.Children.Clear();

        }
    }
    /// <summary>
    /// Deletes a location point by guid through the same controller call as images; -1 means
    /// failure, otherwise the map list is rebuilt.
    /// </summary>
    async void DelSync(string guid)
    {
        bool result = await Shell.Current.DisplayAlert("Alert", "Are you sure you want to delete this point ?", "Yes", "No");
        if (result)
        {
            var x = new InspectDBController().DeleteImageOrSignature(guid);
            if (x != -1)
            {
                LoadSync();
            }
            else
            {
                ShowAlert_Info_Error("Error Was not Deleted");
            }
        }


    }
    /// <summary>
    /// The note file is read to get the note's id, the note is found by path in the shared Notes
    /// list and removed there, and only then is it removed from the database. Any failure,
    /// including a path not in the list (index -1 makes RemoveAt throw), lands in the catch with a
    /// notification and an alert.
    /// </summary>
    private void RemoveNote(string notePath)
    {
        try
        {
            NoteDTO note = JsonConvert.DeserializeObject<NoteDTO>(System.IO.File.ReadAllText(notePath));
            int index = InspectObservationVM.Inspection.Notes.FindIndex(note => note.path == notePath);
            InspectObservationVM.Inspection.Notes.RemoveAt(index);
            CommonMethods._showTextNotification(LanguageService.Translate("NoteRemoved"), 3000);
            new InspectDBController().RemoveInspectionNote(InspectObservationVM.Inspection.Id, note.id);
        }
        catch (Exception ex)
        {
            CommonMethods._showTextNotification(ex.Message, 3000);
            ShowAlert_Info_Error("Error while reading inspection note");
        }
    }

    /// <summary>
    /// Only records with InspectionStatus "Draft" or "Saved" can be finished; for any other status
    /// the click does nothing. Finishing runs only if the popup reports true.
    /// </summary>
    private async void FinishInspection(object sender, EventArgs eventArgs)
    {
        if (inspection.InspectionStatus == "Draft" || inspection.InspectionStatus == "Saved")
        {
            await Shell.Current.ShowPopupAsync(editInspectionPopupPageObj = new EditInspection(value =>
            {
                if (value)
                {
                    FinishInspectionAction();
                }
            }));
        }

    }

    /// <summary>
    /// When a network is available, images and location points are uploaded before validation. A
    /// non-null response Message means validation failed: the message is shown and nothing is
    /// submitted or marked completed.
    /// </summary>
    public async void FinishInspectionAction()
    {
        ProgressBar.IsVisible = true;
        var service = new SubmitInspectionService();
        bool isConsentable = StaticData.IsNetworkAvailable();
        if (isConsentable)
        {
            service.UploadImages();
            service.UploadSync();
        }
        var response = service.ValidateInspection(inspection.Id);
        if (response?.Message != null)
        {
            ProgressBar.IsVisible = false;
            ShowAlert_Info_Error(response.Message);
            return;
        }
        else
        {
            // On success the record is submitted, status updated, and marked "Completed" with the
            // reference numbers held on the shared InspectObservationVM.Inspection.
            var data = service.SubmitInspection(InspectObservationVM.Inspection.Id);
            var query = new InspectDBController().UpdateInspectionStatus();
            var success = new InspectDBController().UpdateInspection(inspection, "Completed", InspectObservationVM.Inspection.CONo, InspectObservationVM.Inspection.PONo, InspectObservationVM.Inspection.CNNo, InspectObservationVM.Inspection.ODHNo);
            // The network is checked again here; the remote sync runs only when it is available,
            // and its failure is reported by notification without undoing the local "Completed"
            // update.
            if (StaticData.IsNetworkAvailable())
            {
                CommonMethods._showTextNotification(LanguageService.Translate("SyncInitiatedNotification"), 3000);
                try
                {
                    // Shows an error label beside each required header field that is blank on the
                    // record.
                    SetDropDownErrorMsg();
                    await new SubmitInspectionService().submitAsync();
                    CommonMethods._showTextNotification(LanguageService.Translate("SyncCompleteNotification"), 3000);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    CommonMethods._showTextNotification(LanguageService.Translate("SyncErrorNotification"), 3000);
                }
            }
            else
            {
                CommonMethods._showTextNotification(LanguageService.Translate("Successfullysaved"), 3000);
            }
            ProgressBar.IsVisible = false;
        }

    }

  
    /// <summary>
    /// Same status gate as finishing; confirming the popup saves the record as "Draft" through
    /// SaveInspectionService.
    /// </summary>
    private async void SaveInspectionBtn_Clicked(object sender, EventArgs eventArgs)
    {
        if (inspection.InspectionStatus == "Draft" || inspection.InspectionStatus == "Saved")
        {
            await Shell.Current.ShowPopupAsync(saveInspectionPopupPageObj = new SaveInspection(value =>
            {
                if (value)
                {
                    SaveInspectionService();
                }
            }));
        }
    }








    private void CreateEvent(object? sender, SelectedItemChangedEventArgs e)
    {
    }

    /// <summary>
    /// A null picker or any value other than the two named views leaves both grids as they were.
    /// </summary>
    private void PickerSortingChanged(object sender, EventArgs e)
    {
        Picker? picker = sender as Picker;
        string selectedItem = picker?.SelectedItem as string;

        switch (selectedItem)
        {
            case "Details View":
                Observation_Cards_Grid.IsVisible = false;
                Observation_Details_Grid.IsVisible = true;
                break;
            case "Cards View":
                Observation_Cards_Grid.IsVisible = true;
                Observation_Details_Grid.IsVisible = false;
                break;

        }
    }

    /// <summary>
    /// Saves the form into temporary records only for "Draft" or "Saved" inspections.
    /// UpdateInspection has no await, so it completes before the loader and progress bar are hidden
    /// here.
    /// </summary>
    private async void btnSaveClick(object arg1, EventArgs arg2)
    {
        ProgressBar.IsVisible = true;
        if (inspection.InspectionStatus == "Draft" || inspection.InspectionStatus == "Saved")
        {

            CommonMethods.ShowLoadingIndicator();
            UpdateInspection();
            CommonMethods.HideLoadingIndicator();
        }
        ProgressBar.IsVisible = false;
    }

    /// <summary>
    /// Removes every entry whose file matches from the list passed in, which hides the field of the
    /// same name. Matches are copied with ToList first so the list is not changed while being
    /// enumerated.
    /// </summary>
    private void RemoveIfAny(string file, List<ImagesFiles> syncimages)
    {
        var tobeDel = (from item in syncimages where item.file == file select item).ToList();
        foreach (var item in tobeDel)
        {
            syncimages.Remove(item);
        }
    }

    /// <summary>
    /// true hides the button and false shows it again.
    /// </summary>
    private async void startStopLoader(Button button, bool status)
    {
        if (status)
        {
            button.IsVisible = false;
        }
        else
        {
            button.IsVisible = true;
        }
    }

    private void openMap(object sender, EventArgs e)
    {
        // The tapped label's BindingContext text is parsed as coordinates, which are passed on as
        // strings for navigation.
        var tapGestureRecognizer = (sender as NameLabel);
        Tuple<double, double> cord = CommonMethods.GetCoordinatesfromString(tapGestureRecognizer.BindingContext.ToString());
        MapNavigation(cord.Item1.ToString(), cord.Item2.ToString());
    }

    private void LoadSyncAudios()
    {
        StackHolderAudio.Children.Clear();
        InspectDBController control = new InspectDBController();
        syncAudios = control.GetImages("audio", inspection.Id);
        if (syncAudios.Count > 0)
        {
            Grid grid = new Grid();
            // Four rows per recording: delete button, description label, player and divider line.
            // Two recordings give eight rows, with items at rows 0 to 3 and 4 to 7.
            for (int i = 0; i < syncAudios.Count * 4; i++)
            {
                RowDefinition rw = new RowDefinition();
                rw.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rw);
            }
            var x = 0;
            foreach (var item in syncAudios)
            {
                Grid gridt = new Grid();
                var columnDefinitiont0 = new ColumnDefinition();
                columnDefinitiont0.Width = new GridLength(98, GridUnitType.Star);
                gridt.ColumnDefinitions.Add(columnDefinitiont0);

                Button deleAudio = new Button { HorizontalOptions = LayoutOptions.End, FontSize = 27, BackgroundColor = Color.FromRgb(231, 47, 79), TextColor = Color.FromRgb(255, 254, 252), WidthRequest = 40, HeightRequest = 50, CornerRadius = 25, FontFamily = "OI", ImageSource = "trash.png" };
                deleAudio.Clicked += (o, e) =>

                {
                    // Audio entries are deleted through the same confirmation and delete call as
                    // images.
                    DelImage(item.guid);
                };
                gridt.Add(deleAudio);
                grid.Add(gridt, 0, x);
                x += 1;

                // The ClassId combines an "audio-" prefix with the file path, so each label can be
                // told apart from the video labels.
                Label labe = new Label { ClassId = "audio-" + item.file, FontSize = 14, TextColor = Color.FromRgb(166, 166, 166), Text = " " + item.desc, WidthRequest = 13000, HeightRequest = 35, IsVisible = true, Margin = new Thickness(15, 0, 0, 0) };

                grid.Add(labe, 0, x);
                x += 1;
                grid.Add(
                    new MediaElement()
                    {
                        ShouldAutoPlay = false,
                        ShouldShowPlaybackControls = true,
                        IsVisible = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        ShouldKeepScreenOn = false,
                        Aspect = Aspect.AspectFill,
                        Source = MediaSource.FromFile(item.file)
                    }, 0, x);
                x += 1;
                var view = new Microsoft.Maui.Controls.BoxView()
                {
                    HeightRequest = 1,
                    Color = Color.FromRgb(238, 238, 238),
                };
                grid.Add(view, 0, x);
                x += 1;
            }
            StackHolderAudio.Add(grid);
        }
        else
        {
            StackHolderAudio.Children.Clear();
        }
    }



    private void LoadSyncVideos()
    {
        StackHolderVideo.Children.Clear();
        InspectDBController control = new InspectDBController();
        syncvideos = control.GetImages("video", inspection.Id);
        if (syncvideos.Count > 0)
        {
            Grid grid = new Grid();
            // Three rows per video: description label, player and divider, so three videos give
            // nine rows. No delete button is built here.
            for (int i = 0; i < syncvideos.Count * 3; i++)
            {
                RowDefinition rw = new RowDefinition();
                rw.Height = GridLength.Auto;
                grid.RowDefinitions.Add(rw);
            }
            var x = 0;
            foreach (var item in syncvideos)
            {
                Label label = new Label { ClassId = "video-" + item.file, FontSize = 14, TextColor = Color.FromRgb(166, 166, 166), Text = " " + item.desc, WidthRequest = 13000, HeightRequest = 35, IsVisible = true, Margin = new Thickness(15, 0, 0, 0) };
                grid.Add(label, 0, x);
                x += 1;
                MediaElement vid = new MediaElement
                {
                    BackgroundColor = Colors.Blue,
                    ShouldAutoPlay = false,
                    ShouldShowPlaybackControls = true,
                    IsVisible = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ShouldKeepScreenOn = false,
                    Aspect = Aspect.AspectFill,
                    Source = MediaSource.FromFile(item.file)
                };



                grid.Add(vid, 0, x);
                x += 1;
                var view = new Microsoft.Maui.Controls.BoxView()
                {
                    HeightRequest = 1,
                    Color = Color.FromRgb(238, 238, 238),
                };
                grid.Add(view, 0, x);
                x += 1;


            }
            StackHolderVideo.Add(grid);
        }
        else
        {
            StackHolderVideo.Children.Clear();
        }
    }

    /// <summary>
    /// The inner catch reports a failed save with a notification and an alert; the outer catch only
    /// hides the loader for failures outside it.
    /// </summary>
    private async void UpdateInspection()
    {
        try
        {
            CommonMethods.ShowLoadingIndicator();
            try
            {
                var data = UpdateInspectionModels();

                // The form is written to the temporary observation records; the returned result is
                // not inspected, so the success notification follows any call that does not throw.
                var result = new InspectDBController().UpdateTempObservationRecords(data, "inspection", 0, "normal");
                CommonMethods._showTextNotification(LanguageService.Translate("ChangesSavedSuccess"), 3000);
            }
            catch (Exception ex)
            {
                CommonMethods.HideLoadingIndicator();
                CommonMethods._showTextNotification("Error While Saving Observation.", 3000);
                ShowAlert_Info_Error("Error While Saving Observation.");
            }
            CommonMethods.HideLoadingIndicator();
        }
        catch (Exception ex)
        {
            CommonMethods.HideLoadingIndicator();
        }
    }

    /// <summary>
    /// Copies the form fields into the shared InspectObservationVM.Inspection, changing that object
    /// in place, and sets its status to "Draft". The control-to-field pairing is as written, for
    /// example Company from inspectedBy and Contractor from jobLocation.
    /// </summary>
    private List<InspectionObservationModel> UpdateInspectionModels()
    {

        var currentModel = InspectObservationVM.Inspection;
        currentModel.status = "Draft";
        currentModel.InspectionTypeText = inspection.InspectionTypeText;
        currentModel.InspectionTypeId = InspectObservationVM.InspectionTemplateYype;
        currentModel.JobName = JobName.Text;
        currentModel.Company = inspectedBy.Text;
        currentModel.Department = comapnyAndDept.Text;
        currentModel.Location = facilityOrLocation.Text;
        currentModel.JobLocation = location.Text;
        currentModel.CONumber = stopCheckNo.Text;
        currentModel.PONumber = permitNo.Text;
        currentModel.SONumber = equipmentNo.Text;
        currentModel.Contractor = jobLocation.Text;
        currentModel.SafetyRep_Name = safetyRepresentative.Name;
        currentModel.SafetyRep_Signature = safetyRepresentative.Base64;
        currentModel.Engineer_Name = supervisorName.Name;
        currentModel.Engineer_Signature = supervisorName.Base64;
        currentModel.isOverview = OverView_Sec.IsChecked;
        // The overview switch decides where the single Description text goes; the other field is
        // set to an empty string.
        if (OverView_Sec.IsChecked)
        {
            currentModel.Overview = Description.Text;
            currentModel.Description = "";
        }
        else
        {
            currentModel.Overview = "";
            currentModel.Description = Description.Text;
        }
        currentModel.SupplierCompany = "";
        currentModel.Author = author.Text;
        // Both InspectionDate and StartOn come from the same date text, converted with ToDateTime
        // and then formatted by DateTimeFormate.
        currentModel.InspectionDate = CommonMethods.DateTimeFormate(inspectionDate.Text.ToDateTime());
        currentModel.StartOn = CommonMethods.DateTimeFormate(inspectionDate.Text.ToDateTime());

        // Wrapped in a list because UpdateTempObservationRecords takes a list of records.
        return new List<InspectionObservationModel>()
        {
            InspectObservationVM.Inspection
        };
    }

    private async void changeTemplate(object sender, EventArgs e)
    {
        // Any observations in the three shared lists require confirmation before the template
        // change clears the checklist and extended tab; with none, the template frame is shown at
        // once. Cancelling leaves everything as it was.
        if (InspectObservationVM.Observations.Count > 0 || InspectObservationVM.NonSatisfactoryObservations.Count > 0 || InspectObservationVM.SortedNonSatisfactoryObservations.Count > 0)
        {
            bool result = await Shell.Current.DisplayAlert("Alert", "If you change inspection type then we will mark all the entered observations as deleted", "Continue", "Cancel");
            if (result)
            {
                chklistSwipeView.ItemsSource = null;
                chklistSwipeView.ItemsSource = null;
                chklistSwipeView.ItemsSource = null;
                ExtentedInspectionTab.Children.Clear();
                predefinedList?.Clear();
                ExtentedInspectionTab.Children.Clear();
                InspectionTypeDTO inspectionType = new InspectDBController().GetInspectionTypeById(InspectObservationVM.InspectionTemplateYype);
            }
        }
        else
        {
            frame.IsVisible = true;
        }
    }

    private void RefreshObs(object sender, EventArgs e)
    {
    }

    private async void MarkItemDelete(string uniqueKey)
    {
        bool result = await Shell.Current.DisplayAlert("Alert", "Are you sure you want to delete this node ?", "Yes", "No");
    }

    /// <summary>
    /// Builds the edit page, closes this modal, and then asks the message receiver to push
    /// "EditInspectionPage".
    /// </summary>
    private void btnAddNonSatisfactory_Clicked(object? sender, EventArgs e)
    {

        EditInspectionPage newPage = new EditInspectionPage();
        this.CloseModal();
        WeakReferenceMessenger.Default.Send(new PushMessage("EditInspectionPage"));
    }


    public void btnAddCheckList_Clicked(object sender, EventArgs eventArgs)
    {
        // The same flow as adding an unsatisfactory item, but the edit page is built with
        // "Predefined Actions".
        EditInspectionPage newPage = new EditInspectionPage("Predefined Actions");
        CloseModal();
        WeakReferenceMessenger.Default.Send(new PushMessage("EditInspectionPage"));


    }


    /// <summary>
    /// A null item is ignored. The item becomes the shared InspectObservationVM.Inspection before
    /// the message is sent, so it is already in place when the message goes out.
    /// </summary>
    private void OnNonSatisfactoryItemClicked_EditSingle(InspectionObservationModel NonSatisfactory)
    {
        if (NonSatisfactory == null)
            return;

        InspectObservationVM.Inspection = NonSatisfactory;
        WeakReferenceMessenger.Default.Send(new PushMessage("Unsatisfactory Modal"));
    }

    private void SwipeView_Open(object? sender, SwipeOpenedEventArgs e)
    {

    }

    private void OnSwipeStartedNonSat(object? sender, SwipeStartedEventArgs e)
    {
        // Dims the parent grid and makes it ignore input until CancelSwipeAsync restores it; the
        // discarded task lets the handler return at once.
        if (_isNotBusy)
        {
            fillParentGrid.Opacity = 0.8;
            fillParentGrid.InputTransparent = true;
            _isNotBusy = false;
            _ = CancelSwipeAsync();
        }
    }

    /// <summary>
    /// Waits one second before clearing the busy flag and restoring the grid.
    /// </summary>
    private async Task CancelSwipeAsync()
    {
        await Task.Delay(1000);

        // Reset the 'isNotBusy' flag
        _isNotBusy = true;

        // Update UI to enable clicks
        fillParentGrid.Opacity = 1;
        fillParentGrid.InputTransparent = false;
    }


    private async void modalCloseAction(object obj)
    {

    }

    /// <summary>
    /// Uploads pending images and points when online, then marks the record "Draft" with the shared
    /// reference numbers. Unlike finishing, nothing is validated first.
    /// </summary>
    private async void SaveInspectionService()
    {
        var service = new SubmitInspectionService();
        bool isConsentable = StaticData.IsNetworkAvailable();
        if (isConsentable)
        {
            service.UploadImages();
            service.UploadSync();
        }
        var query = new InspectDBController().UpdateInspectionStatus();
        var data = new InspectDBController().UpdateInspection(inspection, "Draft", InspectObservationVM.Inspection.CONo, InspectObservationVM.Inspection.PONo, InspectObservationVM.Inspection.CNNo, InspectObservationVM.Inspection.ODHNo);
        CommonMethods._showTextNotification(LanguageService.Translate("Successfullysaved"), 3000);
    }

    /// <summary>
    /// Each label is visible when its field is null, empty or whitespace only; a JobName of "  "
    /// shows jobErroMsg.
    /// </summary>
    private void SetDropDownErrorMsg()
    {

        jobErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.JobName);
        inspectedByErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.Company);
        compDeptErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.Department);
        facilityErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.Location);
        locatTionErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.JobLocation);
        sopNoErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.CONumber);
        pOerrorMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.PONumber);
        equipNoErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.SONumber);
        ContractErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.Contractor);
        authorErroMsg.IsVisible = string.IsNullOrWhiteSpace(inspection.Author);
    }

    /// <summary>
    /// With a project reference on the modal inspection, the reference is edited for that
    /// inspection's Id and InitializeViewModels is called; otherwise the minus button is hidden.
    /// </summary>
    private void referencMinus_Tapped(object? sender, TappedEventArgs e)
    {
        if (modalInspection.projectReferenceId != null)
        {
            var newInspection = new InspectionEditModel().EditReference(modalInspection.projectReferenceId, modalInspection.Id);
            InitializeViewModels();
        }
        else
        {
            btnMinusreferencLinkNote.IsVisible = false;
        }
    }



    /// <summary>
    /// Pulls remote data into the local store; any exception is caught and dropped, and the page is
    /// not reloaded afterwards.
    /// </summary>
    void OnRefreshClicked(System.Object sender, System.EventArgs e)
    {
        try
        {
            SubmitInspectionService serv = new SubmitInspectionService();
            serv.UpdateDataFromRemoteToLocal();
        }
        catch (Exception ex)
        {

        }
    }

    private void MinMaxModes(System.Object sender, System.EventArgs e)
    {

    }

    /// <summary>
    /// Built once for the type; each attachment row becomes a ViewCell from CreateAttachmentItem.
    /// </summary>
    public static DataTemplate AttachmentItemTemplate { get; } = new DataTemplate(CreateAttachmentItem);

    private static object CreateAttachmentItem()
    {
        Grid grid = new Grid
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(5)
        };
        // Star widths of 20, 70 and 10 split the row by ratio: on a 300 unit wide row the columns
        // get 60, 210 and 30, and the last one stays empty.
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(20, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(70, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        Image image = new Image
        {
            WidthRequest = 50,
            HeightRequest = 50,
            HorizontalOptions = LayoutOptions.Start
        };
        // The image binds to the item's file path and the label to its desc, so items need those
        // two properties.
        image.SetBinding(Image.SourceProperty, "file");
        grid.Add(image, 0, 0);

        Label label = new Label();
        label.SetBinding(Label.TextProperty, "desc");
        // The shared row style is applied only when the application and that resource both exist;
        // otherwise the label keeps its defaults.
        if (Application.Current != null && Application.Current.Resources.TryGetValue("ListViewRowLabelStyle", out object rowStyle))
        {
            label.Style = (Style)rowStyle;
        }
        label.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));
        grid.Add(label, 1, 0);

        return new ViewCell { View = grid };
    }
}
