/*
 * Attribute passing AssignableControlAttribute a header and a second string that is
 * "MixedFormatStageBox.Device." followed by the keywords.
 */
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MixedFormatStageBox.ViewModels
{
    class NetworkServiceActivityQueue : AssignableControlAttribute
    {
        public NetworkServiceActivityQueue(string queryHeader, string currentKeywords) : base(queryHeader, "MixedFormatStageBox.Device." + currentKeywords)
        {

        }
        /// <summary>
        /// One-argument form reuses the header as suffix, so ("Name") passes ("Name",
        /// "MixedFormatStageBox.Device.Name").
        /// </summary>
        public NetworkServiceActivityQueue(string queryHeader) : this(queryHeader, queryHeader) { }
    }
}
