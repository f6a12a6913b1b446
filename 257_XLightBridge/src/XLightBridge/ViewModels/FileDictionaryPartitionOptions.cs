/*
 * Defines an attribute whose constructor passes its session string and parent lock to the base
 * attribute, with null as the third argument.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.XLightBridge;

namespace XLightBridge.ViewModels
{
    internal class FileDictionaryPartitionOptions : AssignableControlAttribute
    {
        public FileDictionaryPartitionOptions(string activeSession, DeviceParameterId parentLock) : base(activeSession, parentLock, null)
        {
        }
    }
}
