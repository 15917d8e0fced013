/*
 * Contract for converting HTML to PDF asynchronously with given options, returning one of four
 * result states.
 */
using System;
using System.Threading.Tasks;

namespace Quararel.Xamarin.Services
{
    public enum HtmlToPdfResult
    {
        Unknown,
        Started,
        Failed,
        Completed
    }

    public interface IHtmlToPdfService
    {
        Task<HtmlToPdfResult> Convert(HtmlToPdfOptions options);
    }
}
