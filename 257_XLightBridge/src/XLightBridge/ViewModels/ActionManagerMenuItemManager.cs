/*
 * Declares an attribute that hands a string and a DeviceParameterId straight to its base
 * attribute's constructor.
 */
#region Using Directives


using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;
using TempestDante.IODevice.ViewModels;

#endregion

namespace XLightBridge.ViewModels
{
    internal class ActionManagerMenuItemManager : AssignableControlAttribute
    {
        /// <summary>
        /// Always passes null as the base constructor's third argument, so users of this attribute
        /// cannot set it.
        /// </summary>
        public ActionManagerMenuItemManager(string wrapperLength, DeviceParameterId wrapperAvailable)
            : base(wrapperLength, wrapperAvailable, null)
        {
        }
    }
}
