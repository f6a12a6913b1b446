using System;
using System.Linq;
using System.Linq.Expressions;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;



namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Base GPO output driver class that should be inherited when creating new GPIO
    /// output drivers 
    /// </summary>
    public abstract class OutputDriverBase : MultiGpiStatesIO<GpoStatesEventArgs>, IGpiDest
    {
        /// <summary>
        /// Snapshot of every relay switched off, numbered from 1, that ResetAll pushes back through
        /// the normal update path.
        /// </summary>
        private readonly GpioCollection _initialStates;
        /// <summary>
        /// Serialises every path that edits the states and touches the hardware, so a message and a
        /// routed transfer cannot interleave.
        /// </summary>
        private readonly object _synchObject = new object(); 

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stateCount">Number of GPO states</param>
        protected OutputDriverBase(int stateCount) : base(stateCount)
        {
            PriroraAssert.Assert(stateCount >= 0);

            // Built with the same numbering and length as the base states, so OverwriteAllStates
            // accepts the result after an UpdateFrom.
            _initialStates = new GpioCollection(Enumerable.Range(1, stateCount).Select(q => new Gpio(q, Gpio.State.NotSet)).ToList());
            SourceSummer = new GpiSourceSummer();
            // Routed input reaches this driver only through this handler; Dispose unhooks it
            // before disposing the summer.
            SourceSummer.DetectedActivity += AcceptTransfer;
            
        }

        public SourceSummer<IGpiSource, GpiInputEventArgs> SourceSummer
        {
            get;
            private set;
        }

        public event EventHandler<GpiInputEventArgs> DetectedActivity;

        private void DispatchActivity(GpiInputEventArgs e)
        {
            var handler = DetectedActivity;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Handles messages from the output relay. 
        /// This function is thread-safe.
        /// </summary>
        /// <param name="output">Output relay change</param>
        public void SendGpioMessage(GpoCollection output)
        {
            // Any GPO status other than Off is treated as On, so the relay model stays strictly
            // two-state.
            var incomingData = output.GpoList.Select(q => new Gpio(q.Number, q.Status != Gpo.State.Off ? Gpio.State.Set : Gpio.State.NotSet))
                .ToList();
            UpdateRequest(new GpioCollection(incomingData));
        }

        /// <summary>
        /// Resets all the outputs to their initial states
        /// </summary>
        public void ResetAll()
        {
            UpdateRequest(_initialStates);
        }

        /// <summary>
        /// Reapplies the GPI states without trying to invert
        /// </summary>
        public void ReapplyStates()
        {
            // Pushes the current states to the hardware and raises StatesChanged even when nothing
            // differs, but raises no DetectedActivity.
            lock (_synchObject)
            {
                UpdateHardware();
                OnStatesChanged(new GpoStatesEventArgs(States));
            }
        }

        /// <summary>
        /// Signals 1-n -> pushes data out the driver as if it came from
        /// an external hardware input. Other drivers route to this driver and
        /// those drivers invoke this function to forward their activity to
        /// those drivers 
        /// </summary>
        /// <param name="source"></param>
        /// <param name="e"></param>
        private void AcceptTransfer(object source, LegActivityEventArgs<GpiInputEventArgs> e)
        {
            // The routed activity must carry a GpiCollection; a different payload fails the
            // assert.
            var states = e.Activity.Data as GpiCollection;
            PriroraAssert.Assert(states != null);
            var sourceLeg = e.SourceLeg;
            var destLeg = e.DestLeg;

            // Destination leg, payload and source leg are passed in that order, which differs from
            // the parameter names of UpdateInternal.
            UpdateInternal(destLeg, states, sourceLeg);
        }

        private void UpdateRequest(GpioCollection sender)
        {
            PriroraAssert.Assert(sender != null);
            lock (_synchObject)
            {
                // Works on a copy so the stored states change only through OverwriteAllStates
                // after the update is known to do something.
                var nsc = States.GpioList.ToList();
                var actions = nsc.UpdateFrom(sender.GpioList);
                if (actions.Count == 0)
                    return; //no states were changed, don't raise event
                // Order matters: store the states first, then drive the hardware, then tell
                // listeners, so handlers read what the hardware holds.
                OverwriteAllStates(nsc);
                UpdateHardware();
                OnStatesChanged(new GpoStatesEventArgs(States));
                // Activity lists only the relays UpdateFrom reported as changed, not the whole
                // state set.
                DispatchActivity(new GpiInputEventArgs(new GpiCollection(actions)));
            }
        }

        private void UpdateInternal(int endpoint, GpiCollection sender, int source)
        {
            PriroraAssert.Assert(sender != null);
            lock (_synchObject)
            {
                var nsc = States.GpioList.ToList();
                // The source leg is shifted by one before the per-index update; for example leg 0
                // becomes index 1.
                var index = source + 1;
                var gpi = nsc.UpdateAtIndexFromActivity(endpoint, sender, index);
                // A null result means the routed activity changed nothing, so no hardware write or
                // event follows.
                if (gpi == null)
                    return;
                OverwriteAllStates(nsc);
                UpdateHardware();
                OnStatesChanged(new GpoStatesEventArgs(States));
                DispatchActivity(new GpiInputEventArgs(new GpiCollection(gpi)));
            }
        }


        #region MultiGpioStateIO overrides
        /// <summary>
        /// Updates the GPIO hardware driver with new states
        /// </summary>
        protected abstract void UpdateHardware();
        #endregion


        #region IRoutable implementation
        string IRoutable.RouteName { get { return "Output"; } }
        RoutingPoint IRoutable.RoutingPoint { get { return RoutingPoint.Output; } }
        #endregion

        public override string ToString()
        {
            return "GPI Output: " + base.ToString();
        }

        /// <summary>
        /// Dispose pattern
        /// </summary>
        /// <param name="canDisposeOfManagedResources"></param>
        protected override void Dispose(bool canDisposeOfManagedResources)
        {
            try
            {
                if (canDisposeOfManagedResources)
                {
                    // Dispose may run more than once; the null check and reset keep a second call
                    // from touching a disposed summer.
                    if (SourceSummer != null)
                    {
                        SourceSummer.DetectedActivity -= AcceptTransfer;
                        SourceSummer.Dispose();
                    }
                    SourceSummer = null;
                }
            }
            finally
            {
                // Runs even if the summer throws while disposing, so base listeners are still
                // cleared.
                base.Dispose(canDisposeOfManagedResources);
            }
        }


    }
}
