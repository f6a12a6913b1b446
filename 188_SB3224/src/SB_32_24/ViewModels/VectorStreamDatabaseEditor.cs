/*
 * Attribute that pairs an output ID with a DeviceParameterId and passes both to the base
 * constructor, with null as the third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class VectorStreamDatabaseEditor : AssignableControlAttribute
    {
        public VectorStreamDatabaseEditor(string outputID, DeviceParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
