using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    /// <summary>
    /// This class annotates an IAssignableControl with a symbol list line convoy root address.
    /// </summary>
    class SymbolListLineContext : AssignableControlAttribute
    {
        /// <summary>
        /// Both values go unchanged to the base attribute; this type adds no state of its own.
        /// </summary>
        public SymbolListLineContext(string captionID, DeviceParameterId firstAddress)
            : base(captionID, firstAddress) { }
    }
}
