/*
 * Attribute passing AssignableControlAttribute a header and a second string that is
 * "MixedFormatStageBox.AnalogueInputWithLine." followed by the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class StubTypeActivityQueue : AssignableControlAttribute
    {
        public StubTypeActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.AnalogueInputWithLine." + currentKeywords)
        {

        }
        /// <summary>
        /// Reuses the header as suffix, so ("Gain") passes ("Gain",
        /// "MixedFormatStageBox.AnalogueInputWithLine.Gain").
        /// </summary>
        public StubTypeActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
