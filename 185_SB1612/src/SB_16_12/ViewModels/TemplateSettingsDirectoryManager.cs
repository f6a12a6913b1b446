/*
 * Adds no members to AssignableControlAttribute; its constructor passes a caption ID and a
 * DigitalOutputParameterId first address straight to the base constructor.
 */
using PRIRORA.SB_16_12;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace SB_16_12.ViewModels
{

    internal class TemplateSettingsDirectoryManager : AssignableControlAttribute
    {
        public TemplateSettingsDirectoryManager(string captionID, DigitalOutputParameterId firstAddress) : base(captionID, firstAddress)
        {
        }
    }
}
