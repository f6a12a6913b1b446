/*
 * Sealed attribute that pairs an output ID with a CompensatedDeviceParameterId and passes both to
 * the base constructor, with null as the third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal sealed class EditorTokenDatabaseEditor : AssignableControlAttribute
    {
        public EditorTokenDatabaseEditor(string outputID, CompensatedDeviceParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
