/*
 * Attribute that passes its header to the base AssignableControlAttribute, along with the keywords
 * prefixed by "DanteStageBox.AnalogueInput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class ConfigOptionsActivityQueue : AssignableControlAttribute
    {
        public ConfigOptionsActivityQueue(string queryHeader, string currentKeywords)
            : base(queryHeader, $"DanteStageBox.AnalogueInput.{currentKeywords}")
        {
        }

        /// <summary>
        /// Reuses the header as the keywords, so a header of "Gain" gives the second string
        /// "DanteStageBox.AnalogueInput.Gain".
        /// </summary>
        public ConfigOptionsActivityQueue(string queryHeader)
            : this(queryHeader, queryHeader)
        {
        }
    }
}
