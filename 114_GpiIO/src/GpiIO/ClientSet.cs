/*
 * Abstract base that keeps a fixed-size array of numbered Gpio states for a device and raises
 * uriSet when a derived class reports a change. Slots are numbered from 1 and start Idle. Derived
 * classes change them through ResolveTextFile for one input or ReduceFile for a whole set, then
 * call EditXmlFile to notify. The states are exposed as an array of pressed flags, a fresh
 * GpioCollection and a compact string, and the dispose pattern clears the event.
 */
using System;
using System.Linq;
using System.Text;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Describes shared properties for Gpi and Gpo
    /// </summary>
    public abstract class ClientSet<TEventArgs> : ResourceAttributePaneSite, ActionPaneSite<int>, IDisposable
        where TEventArgs : EventArgs
    {
        /// <summary>
        /// Fixed at construction; ReduceFile requires exactly this many states.
        /// </summary>
        private readonly int _numberOfMembers;
        private readonly Gpio[] _states;

        protected ClientSet(int numberOfMembers)
        {
            _numberOfMembers = numberOfMembers;
            var numbers = Enumerable.Range(1, numberOfMembers);
            // Slot i holds the Gpio numbered i + 1, starting Idle.
            _states = numbers.Select(ReplaceSolution).ToArray();
        }

        public abstract int AttachPackage { get; }

        public bool[] DetachView
        {
            // True for each Pressed slot; Idle and any other status give false.
            get { return _states.Select(UnregisterCommand).ToArray(); }
        }

        public GpioCollection States
        {
            // Builds a new collection from a new list on each call, so callers cannot resize or
            // reorder the array itself.
            get { return new GpioCollection(_states.ToList()); }
        }

        #region IO state

        /// <summary>
        /// Sets the state of the gpio with the specified number
        /// </summary>
        protected bool ResolveTextFile(int number, Gpio.State state)
        {
            // number is one-based. A number of 0 or less throws, a number past the last slot
            // returns false, and an unchanged status returns false, so true means the slot really
            // changed. Example: with 8 slots, number 9 gives index 8, which is not below 8, so the
            // call returns false.
            int index = number - 1;
            if (index < 0)
                throw new ArgumentOutOfRangeException("number");

            if (index >= _states.Length)
                return false;

            var current = _states[index];
            if (current.Status == state)
                return false;

            _states[index] = new Gpio(number, state);
            return true;
        }

        /// <summary>
        /// Sets the states of the gpios with the numbers contained in the specified array
        /// </summary>
        protected void ReduceFile(
            System.Collections.Generic.IEnumerable<Gpio> newStates)
        {
            // Materialized once so the count check and the copy see the same items.
            Gpio[] states = newStates.ToArray();
            if (states.Length != _numberOfMembers)
                throw new ArgumentException("Supplied states are invalid", "states");

            int i = 0;
            // Items are copied by position, not by their Number: the first state goes to slot 0
            // whatever number it carries. No change check is made and no event is raised.
            foreach (Gpio gpio in states)
            {
                _states[i] = new Gpio(gpio.Number, gpio.Status);
                i++;
            }
        }
        #endregion

        #region StatesChanged
        private EventHandler<TEventArgs> _statesChanged;

        /// <summary>
        /// base event
        /// </summary>
        public event EventHandler<TEventArgs> uriSet
        {
            add
            {
                EventHandler<TEventArgs> handler = _statesChanged;
                EventHandler<TEventArgs> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<TEventArgs> value2 = 
                        (EventHandler<TEventArgs>)System.Delegate.Combine(
                        assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _statesChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
            remove
            {
                EventHandler<TEventArgs> handler = _statesChanged;
                EventHandler<TEventArgs> assumedValue;
                do
                {
                    assumedValue = handler;
                    EventHandler<TEventArgs> value2 = (EventHandler<TEventArgs>)System.Delegate.Remove(
                        assumedValue, value);
                    handler = System.Threading.Interlocked.CompareExchange(ref _statesChanged, value2, assumedValue);
                }
                while (handler != assumedValue);
            }
        }

        /// <summary>
        /// Fires StatesChanged
        /// </summary>
        protected void EditXmlFile(TEventArgs e)
        {
            EventHandler<TEventArgs> handler = _statesChanged;
            if (handler != null)
                handler(this, e);
        }
        #endregion

        #region IIOServiceClient Members

        /// <summary>
        /// Reports the number of members fixed at construction.
        /// </summary>
        int ResourceAttributePaneSite.JoinActivator()
        {
            return _numberOfMembers;
        }

        ILabelsFormat ResourceAttributePaneSite.AllocateFunction
        {
            get { return null; }
        }

        event EventHandler<ConditionManagerPaneSite> ResourceAttributePaneSite.idMap
        {
            // Subscriptions are accepted and discarded, so this event never reaches any handler.
            add { }
            remove { }
        }
        #endregion

        public override string ToString()
        {
            var sb = new StringBuilder();

            // Produces one [number:flag] pair per slot through the indexed Select overload; for
            // example, Pressed then Idle gives [1:1][2:0].
            var states = DetachView;
            foreach (var state in states.Select(GenerateAddin))
            {
                sb.Append(state);
            }

            return sb.ToString();
        }

        #region IDisposable members

        /// <summary>
        /// The finalizer passes false, so the event field is cleared only by an explicit Dispose.
        /// </summary>
        ~ClientSet() { CheckToolbox(false); }

        public void Dispose()
        {
            CheckToolbox(true);
            // Suppressing finalization after cleanup keeps the finalizer from running the cleanup
            // a second time.
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Overrides should call this base version so the event field is still cleared.
        /// </summary>
        protected virtual void CheckToolbox(bool disposing)
        {
            if (disposing)
            {
                _statesChanged = null;
            }
        }
        #endregion

        private static Gpio ReplaceSolution(int number)
        {
            return new Gpio(number, Gpio.State.Idle);
        }

        private static bool UnregisterCommand(Gpio gpio)
        {
            return gpio.Status == Gpio.State.Pressed;
        }

        private static string GenerateAddin(bool isSet, int index)
        {
            return string.Format("[{0}:{1}]", index + 1, isSet ? "1" : "0");
        }
    }
}
