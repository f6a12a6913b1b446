/*
 * Collects component and state pairs in arrival order under a lock and hands them out as Arguments
 * built by Window.ListProcess, either all at once or only the oldest count entries. Adding states
 * raises StateChanged after the lock is released. For components validated by bulk status, a new
 * state replaces the most recent buffered entry on the same channel when that entry has the same
 * parameter id.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.UtilsLib;

namespace PRIRORA.WelveZo.Device
{
    sealed class TxStateBuffer : TracedDisposable
    {
        private readonly object sync = new object();

        /// <summary>
        /// List position is the arrival order that both pull methods rely on.
        /// </summary>
        private readonly List<KeyValuePair<RenraTroDeviceComponent,object>> states =
            new List<KeyValuePair<RenraTroDeviceComponent,object>> ();

        public TxStateBuffer()
        {
        }
        internal bool HasBufferedStates()
        {
            lock(sync)
                return states.Any ();
        }
        internal Arguments PullBufferedStates()
        {
            Arguments b;
            lock (sync)
            {
                b = new Arguments(Result.PartialButContinue,Window.ListProcess(states,false));
                WriteTrace(TraceEventType.Verbose, "Pulling buffered states: {0}.", b);
                states.Clear();
            }
            return b;
        }
        internal Arguments PullBufferedStates(int count)
        {
            Arguments b;
            lock (sync)
            {
                // With five buffered states and a count of 2, the first two are pulled and the
                // last three remain in order; a count above the size pulls all of them.
                var oldest = states.Take(count).ToList();
                var newest = states.Skip(count).ToList();
                b = new Arguments(Result.PartialButContinue, Window.ListProcess(oldest, false));
                WriteTrace(TraceEventType.Verbose, "Pulling buffered states: {0}.", b);
                states.Clear();
                states.AddRange(newest);
            }
            return b;
        }
        public event EventHandler StateChanged;
        internal bool BufferState (RenraTroDeviceComponent component, object state)
        {
            return BufferStates (new List<KeyValuePair<RenraTroDeviceComponent, object>> (){new KeyValuePair<RenraTroDeviceComponent, object> (component, state)});
        }
        internal bool BufferStates(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> componentStates)
        {
            PriroraAssert.Assert(componentStates != null);

            lock (sync)
            {
                foreach (var cs in componentStates)
                {
                    var component = cs.Key;
                    var state = cs.Value;


                    // Only the latest entry for the channel is checked, so with A (channel 1,
                    // parameter 1) then B (channel 1, parameter 2) buffered, a new bulk-validated
                    // channel 1, parameter 1 state leaves A in place because B is latest.
                    var lastProject = states.FindLastIndex(cs2 => cs2.Key.Id.Channel == component.Id.Channel);

                    if (component.IsValidatedByBulkStatus && lastProject >= 0 && states [lastProject].Key.Id.ParameterId == component.Id.ParameterId)
                    {
                        WriteTrace (TraceEventType.Verbose, "Removing previously Buffered State for {0}.", component);
                        states.RemoveAt (lastProject);
                    }

                    states.Add (cs);

                    WriteTrace(TraceEventType.Verbose, "Buffered {0} for {1}.", state, component);
                }
            }
            // Raised outside the lock, so handlers run without sync held; it fires and the method
            // returns true even for an empty input.
            RaiseStateChanged ();
            return true;
        }
        private void RaiseStateChanged ()
        {
            var ev = StateChanged;
            if (ev != null)
                ev (this, EventArgs.Empty);
        }
        protected override void Dispose (bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (sync)
                        states.Clear();
                }
            }
            finally
            {
                base.Dispose (disposing);
            }
        }
    }
}
