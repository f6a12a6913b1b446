/*
 * Enumerates the keys that file browser nodes can be sorted by.
 */
using System.Xml.Serialization;
using System.ComponentModel;

namespace PRIRORA.UIFramework.Sorter.FileBrowser
{
    public enum FileBrowserSortParameters
    {
        /// <summary>
        /// Each Description attribute repeats its member's name.
        /// </summary>
        [Description("None")]
        None,
        [Description("Alphanumeric")]
        Alphanumeric,
        [Description("ModifiedDateTime")]
        ModifiedDateTime,
        [Description("CreatedDateTime")]
        CreatedDateTime
    }
}
