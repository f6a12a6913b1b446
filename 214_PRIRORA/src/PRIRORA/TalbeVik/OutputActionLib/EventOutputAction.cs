/*
 * Wraps one event as an output action whose Settings reports that event with the current armed,
 * one-shot and fired state.
 */
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using JetBrains.Annotations;

namespace PRIRORA.TalbeVik.OutputActionLib
{
    /// <summary>
    /// Presents a single event as an automatic action.
    /// </summary>
    public class EventOutputAction : OutputAction
    {
        public EventOutputAction(int uid, [NotNull] EventInfo data, bool armed, bool oneShot)
            : base(uid, data, armed, oneShot)
        {
        }

        /// <summary>
        /// A new object is built on each read, so it reflects the state at that moment.
        /// </summary>
        public override OutputActionEventArgs Settings
            => new EventOutputActionEventArgs(Data as EventInfo, Armed, OneShot, HasFired);
    }
}
