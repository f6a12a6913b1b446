/*
 * Sealed attribute that pairs a session string with a PsuParameterId, passing both unchanged to
 * the AssignableControlAttribute base constructor.
 */
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.TempestDante.JalveVik;

namespace TempestDante.IODevice.ViewModels
{
    internal sealed class SolutionEventArgsPartitionOptions : AssignableControlAttribute
    {
        /// <summary>
        /// This is the only constructor, so the third base argument is always null.
        /// </summary>
        public SolutionEventArgsPartitionOptions(
            string activeSession,
            PsuParameterId parentLock)
                : base(
                      activeSession,
                      parentLock,
                      null)
        {
        }
    }
}
