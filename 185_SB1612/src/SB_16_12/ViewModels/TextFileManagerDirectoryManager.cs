/*
 * Adds no members to AssignableControlAttribute; its constructor forwards a caption ID and a
 * DanteModuleWithSrcParameterId first address to the base constructor unchanged.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{

    internal class TextFileManagerDirectoryManager : AssignableControlAttribute
    {
        public TextFileManagerDirectoryManager(string captionID, DanteModuleWithSrcParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
