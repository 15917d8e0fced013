/*
 * Describes a node in a tree of safety documents read from JSON with short field names. Folders
 * hold child items, and the icon shown depends on whether the node is a folder.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Quararel.Maui.Models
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
        /// With no setter, Json.NET fills the list created in the constructor instead of replacing
        /// it.
        /// </summary>
        [JsonProperty("children")]
        public List<SafetyDocItem> Children { get; }

        public SafetyDocItem()
        {
            Children = new List<SafetyDocItem>();
        }

        public string ImageIcon
        {
            get
            {
                // Any document type other than Folder gets the PDF icon.
                if (DocumentType == SafetyDocType.Folder)
                    return "treeview_folder.png";
                else
                    return "treeview_pdf.png";
            }
        }

    }
}
