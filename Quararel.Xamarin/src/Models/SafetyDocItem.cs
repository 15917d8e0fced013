/*
 * Node of a document tree read from JSON with short keys, where folders hold children and
 * ImageIcon picks an embedded icon resource name by document type.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Quararel.Xamarin.Models
{
    public class SafetyDocItem
    {
        [JsonProperty("sdid")]
        public string Id { get; set; }

        [JsonProperty("dt")]
        public SafetyDocType DocumentType { get; set; }
 
        [JsonProperty("odid")]
        public string OdId { get; set; }

        [JsonProperty("n")]
        public string Name { get; set; }

        [JsonProperty("fn")]
        public string FullName { get; set; }

        /// <summary>
        /// Get-only but created in the constructor, so Json.NET adds child nodes to the existing
        /// list.
        /// </summary>
        [JsonProperty("children")]
        public List<SafetyDocItem> Children { get; }

        public string ImageIcon
        {
            get
            {
                var imagePath = "Quararel.Xamarin.Images.";
                // Any type other than Folder shows the PDF icon.
                if (DocumentType != SafetyDocType.Folder)
                {
                    return imagePath + "treeview_pdf.png";
                }

                return imagePath + "treeview_folder.png";
            }
        }

        public SafetyDocItem()
        {
            Children = new List<SafetyDocItem>();
        }
    }
}
