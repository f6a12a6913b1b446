/*
 * Defines an attribute type that passes its two constructor arguments on to
 * AssignableControlAttribute and adds nothing else.
 */
using System.Runtime.CompilerServices;
using PRIRORA.TempestDante.IODevice.ViewModels.Annotations;

namespace BlacklightIIBridge.ViewModels
{
    class ClientOptions : PRIRORA.UIFramework.Assigner.Annotations.AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always null here.
        /// </summary>
        public ClientOptions(string parentUri, global::PRIRORA.BlacklightIIBridge.DeviceParameterId cancelAvailable) : base(parentUri, cancelAvailable, null) { }
    }
}
