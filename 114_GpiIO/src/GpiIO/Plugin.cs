namespace PRIRORA.GpiIO
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Linq;
    using System.Text;
    using System.Threading;

    using PRIRORA.RoutingEngine;

    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.Severity;

    #endregion

    /// <summary>
    ///     a holder for the something tracesource replicated in several modules
    /// </summary>
    internal static class PackageLayout
    {
        #region Static Fields

        /// <summary>
        ///     a tracesource to associate with these clases
        /// </summary>
        public static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("GpiIO", true);

        #endregion
    }

    /// <summary>
    ///     Provides a basic definition of a possibly interactive control designed to use ports.
    /// </summary>
    /// <typeparam name="TEventArgs">the type of event raised when port state changes</typeparam>
    /// <remarks>
    ///     This model segregates functionality to allow derived controls to be more testable, less
    ///     dependent on external system
    ///     state, and inherently testable.
    ///     Consuming code may be decoupled from implementation helping to produce more flexible and extensible
    ///     applications dynamically.
    /// </remarks>
    public abstract class ControlHelper<TEventArgs> : ActionTokenServerLayout, PaneSettingsServerLayout<int>, IDisposable
        where TEventArgs : EventArgs
    {
        #region Fields

        /// <summary>
        ///     the number of ports of the device
        /// </summary>
        private readonly int count;

        /// <summary>
        ///     the backing array of the ports
        /// </summary>
        private readonly Gpio[] ports;

        /// <summary>
        ///     Event raised when outputs change
        /// </summary>
        private EventHandler<TEventArgs> valueChanged;

        #endregion

        #region Static Fields

        /// <summary>
        ///     a function to convert <see cref="int" /> to <see cref="Gpio" />
        /// </summary>
        private static Func<int, Gpio> gpioFactory;

        /// <summary>
        ///     a function to test boolean state on a gpio port
        /// </summary>
        private static Func<Gpio, bool> isHighTest;

        /// <summary>
        ///     a function to return a port's state and index
        /// </summary>
        private static Func<bool, int, string> portFormatter;

        #endregion

        #region Construction

        /// <summary>
        ///     Initializes a new instance of the <see cref="ControlHelper{TEventArgs}" /> class.
        /// </summary>
        /// <param name="portCount">the number of ports for this device</param>
        protected ControlHelper(int portCount)
        {
            // store count
            count = portCount;

            // build elements
            IEnumerable<int> numbers = Enumerable.Range(1, portCount);

            // Ports are numbered 1 to portCount and start Low; the factory delegate is cached in a
            // static field so later instances reuse it.
            ports = numbers.Select(gpioFactory ?? (gpioFactory = CreateGpio)).ToArray();
        }

        #endregion

        #region Public Properties

        /// <summary>
        ///     Gets the state of the ports as an array of bools
        /// </summary>
        public bool[] GenerateStream
        {
            get
            {
                // Builds a new array on every read, so changing the result does not affect the
                // ports.
                return ports.Select(isHighTest ?? (isHighTest = IsHigh)).ToArray();
            }
        }

        /// <summary>
        ///     Gets the state of the ports
        /// </summary>
        public GpioCollection States
        {
            get
            {
                // Returns a copied list, so callers cannot change the backing array through it.
                return new GpioCollection(ports.ToList());
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        ///     Occurs when io is asynchronously changed
        /// </summary>
        public event EventHandler<TEventArgs> valuesMapAndsyncObjectCache
        {
            add
            {
                // Lock-free compare-and-retry subscription, as in the other events.
                EventHandler<TEventArgs> current = valueChanged;
                EventHandler<TEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<TEventArgs> updated = (EventHandler<TEventArgs>)Delegate.Combine(original, value);
                    current = Interlocked.CompareExchange(ref valueChanged, updated, original);
                }
                while (current != original);
            }

            remove
            {
                EventHandler<TEventArgs> current = valueChanged;
                EventHandler<TEventArgs> original;
                do
                {
                    original = current;
                    EventHandler<TEventArgs> updated = (EventHandler<TEventArgs>)Delegate.Remove(original, value);
                    current = Interlocked.CompareExchange(ref valueChanged, updated, original);
                }
                while (current != original);
            }
        }

        #endregion

        #region Protected Members

        /// <summary>
        ///     Instigates a value change notification to be dispatched
        /// </summary>
        /// <remarks>
        ///     this method is protected from outside as derived classes may not be testable, in which
        ///     cae inheritance was
        ///     deploted for test clases
        /// </remarks>
        /// <param name="e">the event to dispatch</param>
        protected void SearchXmlFile(TEventArgs e)
        {
            // Local copy prevents a race with an unsubscribe between the check and the call.
            EventHandler<TEventArgs> handler = valueChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        ///     provides a protected member to set a port state
        /// </summary>
        /// <remarks>
        ///     since there are protected mmebers allowing state it was natural to state
        ///     functionality in the object itself
        ///     internally state should manage it's own port states
        ///     the class is not a collection though any control may use the method to set a port value
        ///     this method is efficient in that it only returns true if the element changes value
        /// </remarks>
        /// <param name="number">the number of the port to set... internally converted to commensurate index (i.e. 1 to N into 0 to N-1) </param>
        /// <param name="state">the state to set the Gpio</param>
        /// <returns>
        ///     true if the element value changed
        /// </returns>
        protected bool ProcessPane(int number, Gpio.State state)
        {
            // get reference
            int index = number - 1;

            // test index
            if (index < 0)
            {
                // don't protect this... static state so if it fails, bad code...
                throw new ArgumentOutOfRangeException("number");
            }

            // test boundaries
            if (index >= ports.Length)
            {
                // Numbers above the port count are silently ignored, while numbers below 1 throw.
                return false;
            }

            // store reference
            Gpio port = ports[index];

            // test state
            if (port.Status == state)
            {
                // Writing the same state again reports false, so callers can notify only on real
                // changes.
                return false;
            }

            // update state
            ports[index] = new Gpio(number, state);

            return true;
        }

        /// <summary>
        ///     Provides a mass update mechanism for updating <see cref="Gpio" />' indescrimate of state
        /// </summary>
        /// <param name="states">A set of <see cref="Gpio" />'s in their native format! 0 to N-1 This is the means by which a router can update a device</param>
        protected void FindXmlFile(IEnumerable<Gpio> states)
        {
            // store ref
            Gpio[] supplied = states.ToArray();

            // validate parameters
            if (supplied.Length != count)
            {
                // A bulk update must supply exactly one entry per port; a shorter or longer set is
                // rejected before any port is written.
                throw new ArgumentException("Supplied states are invalid", "states");
            }

            // update backing store
            int index = 0;

            foreach (Gpio gpio in supplied)
            {
                // Entries are stored by position, not by their Number, so the supplied order
                // decides which port each one fills.
                ports[index] = new Gpio(gpio.Number, gpio.Status);
                index++;
            }
        }

        #endregion

        #region ActionTokenServerLayout members

        /// <summary>
        ///     Gets the index of the device
        /// </summary>
        /// <remarks>
        ///     Abstract property
        /// </remarks>
        public abstract int Index { get; }

        /// <summary>
        ///     Returns the number of ports.
        /// </summary>
        /// <returns>
        ///     see description
        /// </returns>
        int ActionTokenServerLayout.ToggleActivity()
        {
            // This is the port count given at construction.
            return count;
        }

        /// <summary>
        ///     Gets the native format in which a the device sends and receives data.
        /// </summary>
        /// <value>
        ///     The native format, always null at this level.
        /// </value>
        ILabelsFormat ActionTokenServerLayout.HidePackage
        {
            get
            {
                // No native format is given at this level.
                return null;
            }
        }

        /// <summary>
        ///     Occurs when a Gpio value changes.
        /// </summary>
        event EventHandler<ComponentDesignerServerLayout> ActionTokenServerLayout.idHandle
        {
            // Subscriptions to this interface event are discarded, so it never fires.
            add
            {
            }

            remove
            {
            }
        }

        #endregion

        #region Overrides

        /// <summary>
        ///     Returns a string that represents the current view.
        /// </summary>
        /// <returns>String containing the states of the ports</returns>
        public override string ToString()
        {
            // Example output for three ports with only port 2 high: [1:0][2:1][3:0].
            StringBuilder builder = new StringBuilder();

            // this is the indexless status of the ports
            bool[] portStates = GenerateStream;

            // use linq to convert each element to a formatted string
            foreach (string text in
                portStates.Select(
                    portFormatter
                    ?? (portFormatter = FormatPort)))
            {
                builder.Append(text);
            }

            return builder.ToString();
        }

        #endregion

        #region IDisposable

        /// <summary>
        ///     finalizer
        /// </summary>
        ~ControlHelper()
        {
            // clear managed resources
            CopyBookmark(false);
        }

        /// <summary>
        ///     see <see cref="IDisposable.Dispose" />
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after the managed cleanup stops the finalizer from running
            // the cleanup a second time.
            CopyBookmark(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        ///     dispose workhorse
        /// </summary>
        /// <param name="disposing">
        ///     Whether the method call comes from a Dispose method (its value is <c>true</c>)
        ///     or from a finalizer (its value is <c>false</c>).
        /// </param>
        /// Dispose managed resources if <paramref name="disposing" /> is true.
        protected virtual void CopyBookmark(bool disposing)
        {
            // Handlers are only cleared on the Dispose path.
            if (disposing)
            {
                // remove external references
                valueChanged = null;
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        ///     a function to translate integers to Gpios in the native format
        /// </summary>
        /// <param name="number">the integer to use for the number property of the new instance</param>
        /// <returns>a low gpio with the given number</returns>
        private static Gpio CreateGpio(int number)
        {
            // Unlike the device streams, which start Unknown, these ports start Low.
            return new Gpio(number, Gpio.State.Low);
        }

        /// <summary>
        ///     a test function to convert activel gpio's to boolean indices
        /// </summary>
        /// <param name="gpio">the tested gpio</param>
        /// <returns>true if the gpio is high</returns>
        private static bool IsHigh(Gpio gpio)
        {
            return gpio.Status == Gpio.State.High;
        }

        /// <summary>
        ///     a translation function to convert active gpios to strings
        /// </summary>
        /// <param name="isHigh">the state of the port</param>
        /// <param name="index">the zero based element's index</param>
        /// <returns>
        ///     [1:1] or [2:0]
        /// </returns>
        /// <remarks>
        ///     [1:1] indicates that port one is on for a well populated gpio device
        /// </remarks>
        private static string FormatPort(bool isHigh, int index)
        {
            // provide one based indeixng
            return string.Format("[{0}:{1}]", index + 1, isHigh ? "1" : "0");
        }

        #endregion
    }
}
