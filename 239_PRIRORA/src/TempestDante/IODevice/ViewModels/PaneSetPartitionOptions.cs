/*
 * Sealed attribute that pairs a session string with a TemperatureSensorParameterId by handing both
 * directly to AssignableControlAttribute.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class PaneSetPartitionOptions : AssignableControlAttribute
    {
        /// <summary>
        /// Adds no state of its own, and the third base argument is fixed at null.
        /// </summary>
        public PaneSetPartitionOptions(
            string activeSession,
            TemperatureSensorParameterId parentLock)
                : base(
                      activeSession,
                      parentLock,
                      null)
        {
        }
    }
}
