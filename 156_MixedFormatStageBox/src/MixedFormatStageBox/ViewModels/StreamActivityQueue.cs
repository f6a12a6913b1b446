/*
 * Attribute that gives AssignableControlAttribute a header and a second string formed as
 * "MixedFormatStageBox.DigitalInputPair." plus the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class StreamActivityQueue : AssignableControlAttribute
    {
        public StreamActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.DigitalInputPair." + currentKeywords)
        {

        }
        /// <summary>
        /// With one argument the header is also the suffix, e.g. ("Mute") passes
        /// "MixedFormatStageBox.DigitalInputPair.Mute".
        /// </summary>
        public StreamActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
