/*
 * Attribute passing AssignableControlAttribute a header and a second string that is
 * "MixedFormatStageBox.DigitalInput." followed by the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class ConfigEditorActivityQueue : AssignableControlAttribute
    {
        /// <summary>
        /// A null currentKeywords concatenates as empty, so the second base argument is just the
        /// prefix.
        /// </summary>
        public ConfigEditorActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.DigitalInput." + currentKeywords)
        {

        }
        public ConfigEditorActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
