/*
 * Attribute that passes its header to the base AssignableControlAttribute, along with the keywords
 * prefixed by "DanteStageBox.Device.".
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace DanteStageBoxGUI.ViewModels
{
    internal class EmulatorTreeActivityQueue : AssignableControlAttribute
    {
        public EmulatorTreeActivityQueue(string queryHeader, string currentKeywords)
            : base(queryHeader, $"DanteStageBox.Device.{currentKeywords}")
        {
        }

        /// <summary>
        /// Reuses the header as the keywords, so a header of "Name" gives the second string
        /// "DanteStageBox.Device.Name".
        /// </summary>
        public EmulatorTreeActivityQueue(string queryHeader)
            : this(queryHeader, queryHeader)
        {
        }
    }
}
