/*
 * Attribute that passes its header to the base AssignableControlAttribute, along with the keywords
 * prefixed by "DanteStageBox.AnalogueOutput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class PaneSerializerActivityQueue : AssignableControlAttribute
    {
        public PaneSerializerActivityQueue(string queryHeader, string currentKeywords)
            : base(queryHeader, $"DanteStageBox.AnalogueOutput.{currentKeywords}")
        {
        }

        /// <summary>
        /// Reuses the header as the keywords, so a header of "Level" gives the second string
        /// "DanteStageBox.AnalogueOutput.Level".
        /// </summary>
        public PaneSerializerActivityQueue(string queryHeader)
            : this(queryHeader, queryHeader)
        {
        }
    }
}
