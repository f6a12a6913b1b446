/*
 * Defines an attribute that passes a query header and device parameter id to its base attribute.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    class ServerOptionsToolboxSite : AssignableControlAttribute
    {
        /// <summary>
        /// Both arguments go straight to the base constructor, and its third argument is always
        /// null.
        /// </summary>
        public ServerOptionsToolboxSite(string queryHeader, DeviceParameterId currentKeywords) : base(queryHeader, currentKeywords, null)
        {
        }
    }
}
