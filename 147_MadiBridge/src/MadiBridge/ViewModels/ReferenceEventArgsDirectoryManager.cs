/*
 * Attribute that pairs a caption ID with one DeviceParameterId address; the base receives both,
 * plus null as its third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.MadiBridge;

namespace MadiBridge.ViewModels
{
    internal class ReferenceEventArgsDirectoryManager : AssignableControlAttribute
    {
        public ReferenceEventArgsDirectoryManager(string captionID, DeviceParameterId firstAddress) :
            base(captionID, firstAddress, null)
        {

        }
    }
}
