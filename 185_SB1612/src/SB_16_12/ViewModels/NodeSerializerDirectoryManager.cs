/*
 * Adds no members to AssignableControlAttribute; its constructor forwards a caption ID and a
 * DanteModuleParameterId first address to the base constructor unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{

    internal class NodeSerializerDirectoryManager : AssignableControlAttribute
    {
        public NodeSerializerDirectoryManager(string captionID, DanteModuleParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
