/*
 * Attribute that pairs an output ID with a DanteModuleParameterId and passes both to the base
 * constructor, with null as the third argument.
 */
using PRIRORA.SB_32_24;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_32_24.ViewModels
{
    internal class ActivatorInfoDatabaseEditor : AssignableControlAttribute
    {
        public ActivatorInfoDatabaseEditor(string outputID, DanteModuleParameterId firstLog) : base(outputID, firstLog, null)
        { }
    }
}
