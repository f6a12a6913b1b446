/*
 * Attribute passing AssignableControlAttribute a header and a second string that is
 * "MixedFormatStageBox.AnalogueInput." followed by the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class StoreServiceActivityQueue : AssignableControlAttribute
    {
        public StoreServiceActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.AnalogueInput." + currentKeywords)
        {

        }
        /// <summary>
        /// The header doubles as suffix: ("Trim") passes ("Trim",
        /// "MixedFormatStageBox.AnalogueInput.Trim").
        /// </summary>
        public StoreServiceActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
