/*
 * Two attribute classes pair a caption ID with a GPI input or output address and pass both to the
 * base, with null as the third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.MadiBridge;

namespace MadiBridge.ViewModels
{
    internal class ToolbarDirectoryManager : AssignableControlAttribute
    {
        public ToolbarDirectoryManager(string captionID, GpiInputParameterId firstAddress) :
            base(captionID, firstAddress, null)
        {

        }
    }

    internal class ToolbarTableDirectoryManager : AssignableControlAttribute
    {
        /// <summary>
        /// The GpiOutputParameterId parameter type restricts this attribute to output addresses.
        /// </summary>
        public ToolbarTableDirectoryManager(string captionID, GpiOutputParameterId firstAddress) :
            base(captionID, firstAddress, null)
        {

        }
    }

}
