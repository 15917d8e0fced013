namespace Quararel.Maui.Models;

/// <summary>
/// Image file names looked up in app resources, so renaming a file means changing its constant
/// here.
/// </summary>
public static class AppConstants
{
    public const string ImageSourceCamera = "camera.png";
    public const string ImageSourceGallery = "gallery.png";
    public const string CheckBoxUnchecked = "checkboxunchecked.png";
    public const string RadioButtonUnchecked = "radiobuttonunchecked.png";
    public const string DropDownButton = "downbutton.png";
    public const string LocationPinRed = "locationpinred.png";
    public const string LocationPinGreen = "locationpingreen.png";
    public const string ImageAddDoc = "imagedocspickeradd.png";
    public const string ImageRemoveDoc = "imagedocspickerremove.png";
}
