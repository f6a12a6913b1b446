/*
 * Attribute that pairs an output ID with an AnalogueOutputParameterId and passes both to the base
 * constructor, with null as the third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class TreeNodeContextDatabaseEditor : AssignableControlAttribute
    {
        public TreeNodeContextDatabaseEditor(string outputID, AnalogueOutputParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
