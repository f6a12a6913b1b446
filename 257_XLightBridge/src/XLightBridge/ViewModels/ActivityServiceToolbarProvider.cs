/*
 * An attribute type that forwards a string and a DeviceParameterId to AssignableControlAttribute.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;
namespace XLightBridge.ViewModels
{
    internal class ActivityServiceToolbarProvider : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public ActivityServiceToolbarProvider(string lockCache, DeviceParameterId lastLog)
            : base(lockCache, lastLog, null)
        { }
    }
}
