/*
 * Attribute subclass that forwards its two constructor arguments to AssignableControlAttribute,
 * adding nothing of its own.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    class TextFileProviderReferenceToken : AssignableControlAttribute
    {
        /// <summary>
        /// The base constructor's third argument is always passed as null here.
        /// </summary>
        public TextFileProviderReferenceToken(string outputCollection, DeviceParameterId childWrapper) : base(outputCollection, childWrapper, null)
        {
        }
    }
}
