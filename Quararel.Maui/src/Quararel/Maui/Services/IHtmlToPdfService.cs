namespace Quararel.Maui.Services;

public interface IHtmlToPdfService
{
    Task<HtmlToPdfResult> Convert(HtmlToPdfOptions options);
}

/// <summary>
/// Unknown is the zero value, so an unset result reads as Unknown.
/// </summary>
public enum HtmlToPdfResult
{
    Unknown,
    Started,
    Failed,
    Completed
}
