/*
 * Sealed attribute that pairs an output ID with a CompensatedAnalogueInputParameterId and forwards
 * both to the base constructor, leaving its third argument null.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal sealed class TreeNodeTokenDatabaseEditor : AssignableControlAttribute
    {
        public TreeNodeTokenDatabaseEditor(string outputID, CompensatedAnalogueInputParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
