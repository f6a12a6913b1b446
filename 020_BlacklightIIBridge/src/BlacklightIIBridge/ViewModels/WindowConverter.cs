using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.BlacklightIIBridge;
using System.ComponentModel.Composition;

namespace BlacklightIIBridge.ViewModels
{
    /// <summary>
	/// A converter intended to be used as part of an AssignControl
	/// </summary>
    internal class WindowConverter : AssignableControlAttribute
    {
        /// <param name="previousKeywords">The PreviousKeywords for this instance, </param>
        /// <param name="urlInstance">Reference to one of the Paremters in the <see cref="DeviceParameterId"/></param>
        public WindowConverter(string previousKeywords, DeviceParameterId urlInstance) : base(previousKeywords, urlInstance, null)
        {}
        
    }
}
