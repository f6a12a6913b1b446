/*
 * Attribute that gives AssignableControlAttribute a header and a second string formed as
 * "MixedFormatStageBox.AnalogueOutput." plus the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class GroupResolverActivityQueue : AssignableControlAttribute
    {
        public GroupResolverActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.AnalogueOutput." + currentKeywords)
        {

        }
        /// <summary>
        /// The header is reused as suffix: ("Level") passes ("Level",
        /// "MixedFormatStageBox.AnalogueOutput.Level").
        /// </summary>
        public GroupResolverActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
