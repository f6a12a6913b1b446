/*
 * Sealed attribute that passes its header to the base AssignableControlAttribute, along with the
 * keywords prefixed by "DanteStageBox.CompensatedAnalogueInput.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal sealed class GroupCollectionActivityQueue : AssignableControlAttribute
    {
        public GroupCollectionActivityQueue(string queryHeader, string currentKeywords)
            : base(queryHeader, $"DanteStageBox.CompensatedAnalogueInput.{currentKeywords}")
        {
        }

        /// <summary>
        /// Reuses the header as the keywords, so a header of "Gain" gives the second string
        /// "DanteStageBox.CompensatedAnalogueInput.Gain".
        /// </summary>
        public GroupCollectionActivityQueue(string queryHeader)
            : this(queryHeader, queryHeader)
        {
        }
    }
}
