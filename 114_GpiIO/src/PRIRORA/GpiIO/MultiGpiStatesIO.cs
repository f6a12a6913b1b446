using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.SolraLor;
using System.ComponentModel.Composition;
using PRIRORA.RoutingEngine;



namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Abstract class that handles multiple boolean states. Directly responsible for 
    /// creating and handling  GpioCollection.  The derived class needs to determine
    /// what to do with the new states
    /// </summary> 
    public abstract class MultiGpiStatesIO<TStatesChangedEventArgs> : IHasLegs, IIndexed<int>, IDisposable where TStatesChangedEventArgs : EventArgs
    {
        private readonly int _stateCount;
        /// <summary>
        /// Element i holds relay number i + 1; the length is fixed at construction.
        /// </summary>
        private readonly Gpio[] _states;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="stateCount">Number of relays on this output</param>
        protected MultiGpiStatesIO(int stateCount)
        {
            _stateCount = stateCount;
            _states = Enumerable.Range(1, stateCount).Select(q => new Gpio(q, Gpio.State.NotSet)).ToArray();
            
        }

        public bool[] BoolStates
        {
            // On maps to true and Off to false, index 0 being relay 1.
            get { return _states.Select(q => q.Status == Gpio.State.Set).ToArray();}
        }

        public GpioCollection States
        {
            get
            {
                // Returns a new collection on each read, so callers cannot edit the stored states
                // through it.
                return new GpioCollection(_states.ToList());
            }

        }
        

        /// <summary>
        /// Returns true only when the stored state actually changed; numbers above the relay count
        /// are ignored, below 1 throw.
        /// </summary>
        protected bool SetState(int number, Gpio.State newState)
        {
            var i = number - 1;
            if (i < 0)
                throw new ArgumentOutOfRangeException("number");
            if (i >= _states.Length)
                return false;
            if (_states[i].Status == newState)
                return false;
            // A new Gpio is stored rather than edited, so collections handed out earlier keep
            // their old values.
            _states[i] = new Gpio(number, newState); return true;
        }
        protected void OverwriteAllStates(IEnumerable<Gpio> states)
        {
            var mystates = states.ToArray();
            // The count must match exactly; a shorter or longer set throws and leaves the states
            // untouched.
            if (mystates.Length != _stateCount)
                throw new ArgumentException("Supplied states are invalid", "states");

            var i = 0;
            foreach (var s in mystates)
            {
                // Copied by position: the numbers in the input are kept as given and not checked
                // against the slot.
                _states[i] = new Gpio(s.Number, s.Status);
                i++;
            }
        }
        /// <summary>
        /// Called when a state changes. Derived class knows if state change since it is required
        /// to call SetState
        /// </summary>
        public event EventHandler<TStatesChangedEventArgs> StatesChanged;
        protected void OnStatesChanged(TStatesChangedEventArgs e)
        {
            var s = StatesChanged;
            if (s != null)
                s(this, e);
        }

        #region IHasLegs Implementation - hidden because only the GpiOutput
        // classes should be multi-state. The GpiClasses will forward calls to FormatLabeler
        // and such to this class as appropriate
        int IHasLegs.NumLegs() { return _stateCount; }
        ILabelsFormat IHasLegs.FormatLabeller { get { return null; } }
        /// <summary>
        /// The leg count never changes after construction, so subscriptions are accepted and
        /// dropped.
        /// </summary>
        event EventHandler<LegsConfigChangeEventArgs> IHasLegs.NumLegsChanged { add { } remove { } }
        #endregion


        public override string ToString()
        {
            var sb = new StringBuilder();
            // For example two relays, first on, give "[1:1][2:0]".
            foreach (var c in BoolStates.Select((s, i) => string.Format("[{0}:{1}]", i + 1, s ? "1" : "0")))
                sb.Append(c);
            return sb.ToString();
        }

        #region IIndexed
        public abstract int Index { get; }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool canDisposeOfManagedResources)
        {
            if (canDisposeOfManagedResources)
            {
                // Drops all StatesChanged subscribers so the driver no longer holds references to
                // them.
                StatesChanged = null;
            }
        }
        #endregion
    }
}
