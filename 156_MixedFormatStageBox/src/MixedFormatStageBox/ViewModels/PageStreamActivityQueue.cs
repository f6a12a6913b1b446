/*
 * Attribute that gives AssignableControlAttribute a header and a second string formed as
 * "MixedFormatStageBox.DigitalOutput." plus the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class PageStreamActivityQueue : AssignableControlAttribute
    {
        /// <summary>
        /// An empty or null currentKeywords leaves the second base argument as the bare prefix.
        /// </summary>
        public PageStreamActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.DigitalOutput." + currentKeywords)
        {

        }
        public PageStreamActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
