/*
 * Subclasses AssignableControlAttribute, forwarding a header string and device parameter id to its
 * base constructor.
 */
using PRIRORA.BlacklightIIBridge;
using TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace BlacklightIIBridge.ViewModels
{
    class MenuItemFactory : AssignableControlAttribute
    {
        
        /// <summary>
        /// The base's third argument is always null, cast so that it is typed as string.
        /// </summary>
        public MenuItemFactory(string queryHeader,DeviceParameterId currentKeywords) : base(queryHeader, currentKeywords, (string)null)
        {

        }
    }
}
