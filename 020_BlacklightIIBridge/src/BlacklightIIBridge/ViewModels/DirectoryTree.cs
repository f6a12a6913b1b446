/*
 * Defines an AssignableControlAttribute subtype that forwards its string and DeviceParameterId to
 * the base, with null as the third argument.
 */
using PRIRORA.BlacklightIIBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace BlacklightIIBridge.ViewModels
{
    class DirectoryTree : AssignableControlAttribute
    {
        public DirectoryTree(string lockCache, DeviceParameterId lastLog) : base(lockCache, lastLog, null)
        {
        }
    }
}
