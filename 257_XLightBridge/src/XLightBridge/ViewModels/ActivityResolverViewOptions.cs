/*
 * Declares an assignable control attribute that takes a name token and a device parameter.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    class ActivityResolverViewOptions : AssignableControlAttribute
    {
        /// <summary>
        /// The (string) cast on null selects the base overload with a string third parameter.
        /// </summary>
        public ActivityResolverViewOptions(string nameToken, DeviceParameterId reasonCount) : base(nameToken, reasonCount, (string)null)
        {
        }
    }
}
