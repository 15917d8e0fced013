/*
 * Builds the PDF viewer page address by appending pdfjs/web/viewer.html to the file helper's
 * resources base URL, on every read.
 */
namespace Quararel.Maui.Controls;

public static class PDFUtils
{
    static string GetBaseUrl() => DependencyService.Get<IFileHelper>().ResourcesBaseUrl + "pdfjs/";

    public static string PdfJsViewerUri => GetBaseUrl() + "web/viewer.html";
}
