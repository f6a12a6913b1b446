/*
 * Sealed attribute that pairs a session string with a FanParameterId by handing both directly to
 * AssignableControlAttribute.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class StreamListPartitionOptions : AssignableControlAttribute
    {
        /// <summary>
        /// Keeps no fields of its own and always supplies null as the third base argument.
        /// </summary>
        public StreamListPartitionOptions(
            string activeSession,
            FanParameterId parentLock)
                : base(
                      activeSession,
                      parentLock,
                      null)
        {
        }
    }
}
