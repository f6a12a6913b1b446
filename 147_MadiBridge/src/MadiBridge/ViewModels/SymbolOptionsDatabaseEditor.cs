/*
 * Attribute that forwards an output ID and a device parameter ID to its base attribute.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;


namespace MadiBridge.ViewModels
{
    class SymbolOptionsDatabaseEditor : AssignableControlAttribute
    {
        /// <summary>
        /// Only the parameter ID type differs from the two GPI variants; the third base argument is
        /// null.
        /// </summary>
        public SymbolOptionsDatabaseEditor(string outputID, DeviceParameterId firstLog)
            : base(outputID, firstLog, null) { }
    }
}
