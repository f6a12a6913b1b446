/*
 * Attribute that hands AssignableControlAttribute a header plus a second string built by prefixing
 * the keywords with "MixedFormatStageBox.AnalogueInputWithMic.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class ConditionEditorActivityQueue : AssignableControlAttribute
    {
        public ConditionEditorActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.AnalogueInputWithMic." + currentKeywords)
        {

        }
        /// <summary>
        /// With one argument the header doubles as suffix: ("Gain") passes ("Gain",
        /// "MixedFormatStageBox.AnalogueInputWithMic.Gain").
        /// </summary>
        public ConditionEditorActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }

    }
}
