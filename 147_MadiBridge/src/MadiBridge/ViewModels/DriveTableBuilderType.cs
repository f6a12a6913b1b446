/*
 * Binds a parent name to a DeviceParameterId through the AssignableControlAttribute base.
 */
using PRIRORA.MadiBridge;
using PRIRORA.UIFramework.Assigner.Annotations;

namespace MadiBridge.ViewModels
{
    class DriveTableBuilderType : AssignableControlAttribute
    {
        /// <summary>
        /// Only forwards both arguments, unchanged, to the base constructor.
        /// </summary>
        public DriveTableBuilderType(string parentName, DeviceParameterId lastSyncObject) : base(parentName, lastSyncObject)
        {
        }
    }
}
