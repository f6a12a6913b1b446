/*
 * Wraps a GPO collection as an output action, and the constructor's enabled flag becomes the base
 * class's armed state.
 */
using JetBrains.Annotations;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.OutputActionLib;

namespace PRIRORA.TalbeVik.OutputActionLib
{
    /// <summary>
    /// Presents a GPO event as an automatic action.
    /// </summary>
    public class GpiOutputAction : OutputAction
    {
        public GpiOutputAction(int uid, [NotNull] GpoCollection data, bool enabled, bool oneShot)
            : base(uid, data, enabled, oneShot)
        {
        }

        /// <summary>
        /// A new object is built on every read, carrying the current armed, one-shot and fired
        /// flags.
        /// </summary>
        public override OutputActionEventArgs Settings
            => new GpioOutputActionEventArgs(Data as GpoCollection, Armed, OneShot, HasFired);
    }
}
