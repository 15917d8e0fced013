#pragma warning disable 1591

namespace Quararel.Maui.Resources.LocalizationResources {

	/// <summary>
	/// A class representing localized string resources.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class AppResources {
		
		private static global::System.Resources.ResourceManager resourceMan;
		
		private static global::System.Globalization.CultureInfo resourceCulture;
		
		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal AppResources() {
		}
		
		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Quararel.Maui.Resources.LocalizationResources.AppResources", typeof(AppResources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		internal static string Add_Text {
			get {
				return ResourceManager.GetString("Add Text", resourceCulture);
			}
		}
		
		internal static string AlertImageEditorPageDeleteTitle {
			get {
				return ResourceManager.GetString("AlertImageEditorPageDeleteTitle", resourceCulture);
			}
		}
		
		internal static string AlertImageEditorPageMessage {
			get {
				return ResourceManager.GetString("AlertImageEditorPageMessage", resourceCulture);
			}
		}
		
		internal static string AlertImageEditorPageMessageNo {
			get {
				return ResourceManager.GetString("AlertImageEditorPageMessageNo", resourceCulture);
			}
		}
		
		internal static string AlertImageEditorPageMessageYes {
			get {
				return ResourceManager.GetString("AlertImageEditorPageMessageYes", resourceCulture);
			}
		}
		
		internal static string BackButtonTitleCloseNav {
			get {
				return ResourceManager.GetString("BackButtonTitleCloseNav", resourceCulture);
			}
		}
		
		internal static string Blur {
			get {
				return ResourceManager.GetString("Blur", resourceCulture);
			}
		}
		
		internal static string Brightness {
			get {
				return ResourceManager.GetString("Brightness", resourceCulture);
			}
		}
		
		internal static string btnClose {
			get {
				return ResourceManager.GetString("btnClose", resourceCulture);
			}
		}
		
		internal static string BtnSignaturePadAcceptText {
			get {
				return ResourceManager.GetString("BtnSignaturePadAcceptText", resourceCulture);
			}
		}
		
		internal static string BtnSignaturePadClearText {
			get {
				return ResourceManager.GetString("BtnSignaturePadClearText", resourceCulture);
			}
		}
		
		internal static string Cancel {
			get {
				return ResourceManager.GetString("Cancel", resourceCulture);
			}
		}
		
		internal static string circle {
			get {
				return ResourceManager.GetString("circle", resourceCulture);
			}
		}
		
		internal static string ConstRemoveGeoLocation {
			get {
				return ResourceManager.GetString("ConstRemoveGeoLocation", resourceCulture);
			}
		}
		
		internal static string Contrast {
			get {
				return ResourceManager.GetString("Contrast", resourceCulture);
			}
		}
		
		internal static string Crop {
			get {
				return ResourceManager.GetString("Crop", resourceCulture);
			}
		}
		
		internal static string custom {
			get {
				return ResourceManager.GetString("custom", resourceCulture);
			}
		}
		
		internal static string DialogsOk {
			get {
				return ResourceManager.GetString("DialogsOk", resourceCulture);
			}
		}
		
		internal static string ellipse {
			get {
				return ResourceManager.GetString("ellipse", resourceCulture);
			}
		}
		
		internal static string EnterText {
			get {
				return ResourceManager.GetString("EnterText", resourceCulture);
			}
		}
		
		internal static string ErrAlbumSelectPhoto {
			get {
				return ResourceManager.GetString("ErrAlbumSelectPhoto", resourceCulture);
			}
		}
		
		internal static string ErrAlbumSelectPick {
			get {
				return ResourceManager.GetString("ErrAlbumSelectPick", resourceCulture);
			}
		}
		
		internal static string ErrCameraNotFound {
			get {
				return ResourceManager.GetString("ErrCameraNotFound", resourceCulture);
			}
		}
		
		internal static string ErrCameraPermissionNotGranted {
			get {
				return ResourceManager.GetString("ErrCameraPermissionNotGranted", resourceCulture);
			}
		}
		
		internal static string ErrCameraPermissionRequired {
			get {
				return ResourceManager.GetString("ErrCameraPermissionRequired", resourceCulture);
			}
		}
		
		internal static string ErrClosingPhotoEditor {
			get {
				return ResourceManager.GetString("ErrClosingPhotoEditor", resourceCulture);
			}
		}
		
		internal static string ErrFailedAddGeoTag {
			get {
				return ResourceManager.GetString("ErrFailedAddGeoTag", resourceCulture);
			}
		}
		
		internal static string ErrFailedLocationService {
			get {
				return ResourceManager.GetString("ErrFailedLocationService", resourceCulture);
			}
		}
		
		internal static string ErrGalleryNothingReturn {
			get {
				return ResourceManager.GetString("ErrGalleryNothingReturn", resourceCulture);
			}
		}
		
		internal static string ErrMsgMaxImagesAlreadySelected {
			get {
				return ResourceManager.GetString("ErrMsgMaxImagesAlreadySelected", resourceCulture);
			}
		}
		
		internal static string ErrMsgMaxNumberImages {
			get {
				return ResourceManager.GetString("ErrMsgMaxNumberImages", resourceCulture);
			}
		}
		
		internal static string ErrNoImageAdded {
			get {
				return ResourceManager.GetString("ErrNoImageAdded", resourceCulture);
			}
		}
		
		internal static string ErrNoPhotoAddedAtTime {
			get {
				return ResourceManager.GetString("ErrNoPhotoAddedAtTime", resourceCulture);
			}
		}
		
		internal static string ErrNotEnableAddGeoTag {
			get {
				return ResourceManager.GetString("ErrNotEnableAddGeoTag", resourceCulture);
			}
		}
		
		internal static string ErrNotSpportAddGeoTag {
			get {
				return ResourceManager.GetString("ErrNotSpportAddGeoTag", resourceCulture);
			}
		}
		
		internal static string ErrorNoPhotoReturn {
			get {
				return ResourceManager.GetString("ErrorNoPhotoReturn", resourceCulture);
			}
		}
		
		internal static string ErrPermissionAddGeoTag {
			get {
				return ResourceManager.GetString("ErrPermissionAddGeoTag", resourceCulture);
			}
		}
		
		internal static string ErrPhotoPermissionNotGranted {
			get {
				return ResourceManager.GetString("ErrPhotoPermissionNotGranted", resourceCulture);
			}
		}
		
		internal static string ErrStartingPhotoEditor {
			get {
				return ResourceManager.GetString("ErrStartingPhotoEditor", resourceCulture);
			}
		}
		
		internal static string ErrWritePermissionRequired {
			get {
				return ResourceManager.GetString("ErrWritePermissionRequired", resourceCulture);
			}
		}
		
		internal static string Fill {
			get {
				return ResourceManager.GetString("Fill", resourceCulture);
			}
		}
		
		internal static string HeaderTextDay {
			get {
				return ResourceManager.GetString("HeaderTextDay", resourceCulture);
			}
		}
		
		internal static string HeaderTextHour {
			get {
				return ResourceManager.GetString("HeaderTextHour", resourceCulture);
			}
		}
		
		internal static string HeaderTextMeridiem {
			get {
				return ResourceManager.GetString("HeaderTextMeridiem", resourceCulture);
			}
		}
		
		internal static string HeaderTextMinutes {
			get {
				return ResourceManager.GetString("HeaderTextMinutes", resourceCulture);
			}
		}
		
		internal static string HeaderTextMonth {
			get {
				return ResourceManager.GetString("HeaderTextMonth", resourceCulture);
			}
		}
		
		internal static string HeaderTextSelectDate {
			get {
				return ResourceManager.GetString("HeaderTextSelectDate", resourceCulture);
			}
		}
		
		internal static string HeaderTextSelectTime {
			get {
				return ResourceManager.GetString("HeaderTextSelectTime", resourceCulture);
			}
		}
		
		internal static string HeaderTextYear {
			get {
				return ResourceManager.GetString("HeaderTextYear", resourceCulture);
			}
		}
		
		internal static string Hue {
			get {
				return ResourceManager.GetString("Hue", resourceCulture);
			}
		}
		
		internal static string ImageEditorHeaderText {
			get {
				return ResourceManager.GetString("ImageEditorHeaderText", resourceCulture);
			}
		}
		
		internal static string LabelSearchSafetyDocs {
			get {
				return ResourceManager.GetString("LabelSearchSafetyDocs", resourceCulture);
			}
		}
		
		internal static string LabelTempAlbumName {
			get {
				return ResourceManager.GetString("LabelTempAlbumName", resourceCulture);
			}
		}
		
		internal static string LabelTextCamera {
			get {
				return ResourceManager.GetString("LabelTextCamera", resourceCulture);
			}
		}
		
		internal static string LabelTextGallery {
			get {
				return ResourceManager.GetString("LabelTextGallery", resourceCulture);
			}
		}
		
		internal static string lblNotification {
			get {
				return ResourceManager.GetString("lblNotification", resourceCulture);
			}
		}
		
		internal static string OK {
			get {
				return ResourceManager.GetString("OK", resourceCulture);
			}
		}
		
		internal static string original {
			get {
				return ResourceManager.GetString("original", resourceCulture);
			}
		}
		
		internal static string PlaceholderFilter {
			get {
				return ResourceManager.GetString("PlaceholderFilter", resourceCulture);
			}
		}
		
		internal static string Reset {
			get {
				return ResourceManager.GetString("Reset", resourceCulture);
			}
		}
		
		internal static string Saturation {
			get {
				return ResourceManager.GetString("Saturation", resourceCulture);
			}
		}
		
		internal static string Save {
			get {
				return ResourceManager.GetString("Save", resourceCulture);
			}
		}
		
		internal static string Sharpen {
			get {
				return ResourceManager.GetString("Sharpen", resourceCulture);
			}
		}
		
		internal static string square {
			get {
				return ResourceManager.GetString("square", resourceCulture);
			}
		}
		
		internal static string TextAddGeoTag {
			get {
				return ResourceManager.GetString("TextAddGeoTag", resourceCulture);
			}
		}
		
		internal static string TitleMultiPhoto {
			get {
				return ResourceManager.GetString("TitleMultiPhoto", resourceCulture);
			}
		}
		
		internal static string TitleSelectOneOrMore {
			get {
				return ResourceManager.GetString("TitleSelectOneOrMore", resourceCulture);
			}
		}
	}

	/// <summary>
	/// A class representing localized string resources.
	/// </summary>
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Build.Tasks.StronglyTypedResourceBuilder", "15.1.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	internal class AppResources_es {

		private static global::System.Resources.ResourceManager resourceMan;

		private static global::System.Globalization.CultureInfo resourceCulture;

		[global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal AppResources_es() {
		}

		/// <summary>
		///   Returns the cached ResourceManager instance used by this class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Resources.ResourceManager ResourceManager {
			get {
				if (object.ReferenceEquals(resourceMan, null)) {
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Quararel.Maui.Resources.LocalizationResources.AppResources.es", typeof(AppResources_es).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}

		/// <summary>
		///   Overrides the current thread's CurrentUICulture property for all
		///   resource lookups using this strongly typed resource class.
		/// </summary>
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		internal static global::System.Globalization.CultureInfo Culture {
			get {
				return resourceCulture;
			}
			set {
				resourceCulture = value;
			}
		}

		internal static string Add_Text {
			get {
				return ResourceManager.GetString("Add Text", resourceCulture);
			}
		}

		internal static string AlertImageEditorPageDeleteTitle {
			get {
				return ResourceManager.GetString("AlertImageEditorPageDeleteTitle", resourceCulture);
			}
		}

		internal static string AlertImageEditorPageMessage {
			get {
				return ResourceManager.GetString("AlertImageEditorPageMessage", resourceCulture);
			}
		}

		internal static string AlertImageEditorPageMessageNo {
			get {
				return ResourceManager.GetString("AlertImageEditorPageMessageNo", resourceCulture);
			}
		}

		internal static string AlertImageEditorPageMessageYes {
			get {
				return ResourceManager.GetString("AlertImageEditorPageMessageYes", resourceCulture);
			}
		}

		internal static string BackButtonTitleCloseNav {
			get {
				return ResourceManager.GetString("BackButtonTitleCloseNav", resourceCulture);
			}
		}

		internal static string Blur {
			get {
				return ResourceManager.GetString("Blur", resourceCulture);
			}
		}

		internal static string Brightness {
			get {
				return ResourceManager.GetString("Brightness", resourceCulture);
			}
		}

		internal static string BtnSignaturePadAcceptText {
			get {
				return ResourceManager.GetString("BtnSignaturePadAcceptText", resourceCulture);
			}
		}

		internal static string BtnSignaturePadClearText {
			get {
				return ResourceManager.GetString("BtnSignaturePadClearText", resourceCulture);
			}
		}

		internal static string Cancel {
			get {
				return ResourceManager.GetString("Cancel", resourceCulture);
			}
		}

		internal static string circle {
			get {
				return ResourceManager.GetString("circle", resourceCulture);
			}
		}

		internal static string ConstRemoveGeoLocation {
			get {
				return ResourceManager.GetString("ConstRemoveGeoLocation", resourceCulture);
			}
		}

		internal static string Contrast {
			get {
				return ResourceManager.GetString("Contrast", resourceCulture);
			}
		}

		internal static string Crop {
			get {
				return ResourceManager.GetString("Crop", resourceCulture);
			}
		}

		internal static string custom {
			get {
				return ResourceManager.GetString("custom", resourceCulture);
			}
		}

		internal static string DialogsOk {
			get {
				return ResourceManager.GetString("DialogsOk", resourceCulture);
			}
		}

		internal static string ellipse {
			get {
				return ResourceManager.GetString("ellipse", resourceCulture);
			}
		}

		internal static string EnterText {
			get {
				return ResourceManager.GetString("EnterText", resourceCulture);
			}
		}

		internal static string ErrAlbumSelectPhoto {
			get {
				return ResourceManager.GetString("ErrAlbumSelectPhoto", resourceCulture);
			}
		}

		internal static string ErrAlbumSelectPick {
			get {
				return ResourceManager.GetString("ErrAlbumSelectPick", resourceCulture);
			}
		}

		internal static string ErrCameraNotFound {
			get {
				return ResourceManager.GetString("ErrCameraNotFound", resourceCulture);
			}
		}

		internal static string ErrCameraPermissionNotGranted {
			get {
				return ResourceManager.GetString("ErrCameraPermissionNotGranted", resourceCulture);
			}
		}

		internal static string ErrCameraPermissionRequired {
			get {
				return ResourceManager.GetString("ErrCameraPermissionRequired", resourceCulture);
			}
		}

		internal static string ErrClosingPhotoEditor {
			get {
				return ResourceManager.GetString("ErrClosingPhotoEditor", resourceCulture);
			}
		}

		internal static string ErrFailedAddGeoTag {
			get {
				return ResourceManager.GetString("ErrFailedAddGeoTag", resourceCulture);
			}
		}

		internal static string ErrFailedLocationService {
			get {
				return ResourceManager.GetString("ErrFailedLocationService", resourceCulture);
			}
		}

		internal static string ErrGalleryNothingReturn {
			get {
				return ResourceManager.GetString("ErrGalleryNothingReturn", resourceCulture);
			}
		}

		internal static string ErrMsgMaxImagesAlreadySelected {
			get {
				return ResourceManager.GetString("ErrMsgMaxImagesAlreadySelected", resourceCulture);
			}
		}

		internal static string ErrMsgMaxNumberImages {
			get {
				return ResourceManager.GetString("ErrMsgMaxNumberImages", resourceCulture);
			}
		}

		internal static string ErrNoImageAdded {
			get {
				return ResourceManager.GetString("ErrNoImageAdded", resourceCulture);
			}
		}

		internal static string ErrNoPhotoAddedAtTime {
			get {
				return ResourceManager.GetString("ErrNoPhotoAddedAtTime", resourceCulture);
			}
		}

		internal static string ErrNotEnableAddGeoTag {
			get {
				return ResourceManager.GetString("ErrNotEnableAddGeoTag", resourceCulture);
			}
		}

		internal static string ErrNotSpportAddGeoTag {
			get {
				return ResourceManager.GetString("ErrNotSpportAddGeoTag", resourceCulture);
			}
		}

		internal static string ErrorNoPhotoReturn {
			get {
				return ResourceManager.GetString("ErrorNoPhotoReturn", resourceCulture);
			}
		}

		internal static string ErrPermissionAddGeoTag {
			get {
				return ResourceManager.GetString("ErrPermissionAddGeoTag", resourceCulture);
			}
		}

		internal static string ErrPhotoPermissionNotGranted {
			get {
				return ResourceManager.GetString("ErrPhotoPermissionNotGranted", resourceCulture);
			}
		}

		internal static string ErrStartingPhotoEditor {
			get {
				return ResourceManager.GetString("ErrStartingPhotoEditor", resourceCulture);
			}
		}

		internal static string ErrWritePermissionRequired {
			get {
				return ResourceManager.GetString("ErrWritePermissionRequired", resourceCulture);
			}
		}

		internal static string Fill {
			get {
				return ResourceManager.GetString("Fill", resourceCulture);
			}
		}

		internal static string HeaderTextDay {
			get {
				return ResourceManager.GetString("HeaderTextDay", resourceCulture);
			}
		}

		internal static string HeaderTextHour {
			get {
				return ResourceManager.GetString("HeaderTextHour", resourceCulture);
			}
		}

		internal static string HeaderTextMeridiem {
			get {
				return ResourceManager.GetString("HeaderTextMeridiem", resourceCulture);
			}
		}

		internal static string HeaderTextMinutes {
			get {
				return ResourceManager.GetString("HeaderTextMinutes", resourceCulture);
			}
		}

		internal static string HeaderTextMonth {
			get {
				return ResourceManager.GetString("HeaderTextMonth", resourceCulture);
			}
		}

		internal static string HeaderTextSelectDate {
			get {
				return ResourceManager.GetString("HeaderTextSelectDate", resourceCulture);
			}
		}

		internal static string HeaderTextSelectTime {
			get {
				return ResourceManager.GetString("HeaderTextSelectTime", resourceCulture);
			}
		}

		internal static string HeaderTextYear {
			get {
				return ResourceManager.GetString("HeaderTextYear", resourceCulture);
			}
		}

		internal static string Hue {
			get {
				return ResourceManager.GetString("Hue", resourceCulture);
			}
		}

		internal static string ImageEditorHeaderText {
			get {
				return ResourceManager.GetString("ImageEditorHeaderText", resourceCulture);
			}
		}

		internal static string LabelSearchSafetyDocs {
			get {
				return ResourceManager.GetString("LabelSearchSafetyDocs", resourceCulture);
			}
		}

		internal static string LabelTextCamera {
			get {
				return ResourceManager.GetString("LabelTextCamera", resourceCulture);
			}
		}

		internal static string LabelTextGallery {
			get {
				return ResourceManager.GetString("LabelTextGallery", resourceCulture);
			}
		}

		internal static string OK {
			get {
				return ResourceManager.GetString("OK", resourceCulture);
			}
		}

		internal static string original {
			get {
				return ResourceManager.GetString("original", resourceCulture);
			}
		}

		internal static string PlaceholderFilter {
			get {
				return ResourceManager.GetString("PlaceholderFilter", resourceCulture);
			}
		}

		internal static string Reset {
			get {
				return ResourceManager.GetString("Reset", resourceCulture);
			}
		}

		internal static string Saturation {
			get {
				return ResourceManager.GetString("Saturation", resourceCulture);
			}
		}

		internal static string Save {
			get {
				return ResourceManager.GetString("Save", resourceCulture);
			}
		}

		internal static string Sharpen {
			get {
				return ResourceManager.GetString("Sharpen", resourceCulture);
			}
		}

		internal static string square {
			get {
				return ResourceManager.GetString("square", resourceCulture);
			}
		}

		internal static string TextAddGeoTag {
			get {
				return ResourceManager.GetString("TextAddGeoTag", resourceCulture);
			}
		}

		internal static string TitleMultiPhoto {
			get {
				return ResourceManager.GetString("TitleMultiPhoto", resourceCulture);
			}
		}

		internal static string TitleSelectOneOrMore {
			get {
				return ResourceManager.GetString("TitleSelectOneOrMore", resourceCulture);
			}
		}
	}
}
#pragma warning restore 1591
