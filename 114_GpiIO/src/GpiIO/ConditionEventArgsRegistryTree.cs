using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
namespace PRIRORA.GpiIO
{
    /// <summary>
    /// Holds one state per pin in an immutable collection that is swapped whole on each change, so
    /// readers of States never see a half-updated list.
    /// </summary>
    public sealed class ConditionEventArgsRegistryTree : RegistryLayoutRegistryTree, EmulatorTableRegistryTree
    {
        #region Fields

        private readonly VectorDesignerRegistryTree pulseGenerator;

        private static int pulseWorkerStarted;

        private readonly int count;

        private readonly object syncRoot = new object();

        private GpioCollection states;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionEventArgsRegistryTree" /> class.
        /// </summary>
        /// <param name="index">The index.</param>
        /// <param name="gpioCount">The number of GPIOs.</param>
        public ConditionEventArgsRegistryTree(int index, int gpioCount)
            : base(index, gpioCount)
        {
            // The count comes from the shared registry, not from gpioCount; it is the value
            // reported in the GPI event args and the one handed back to the registry on dispose.
            count = ConnectionConverterRegistryTree.InsertPane.LoadControl();
            States = CreateGpios(gpioCount);
            pulseGenerator = VectorDesignerRegistryTree.Instance;
            // The pulse thread on the shared generator is started once, by the first instance;
            // later instances reuse the same worker on the singleton queue.
            if (Interlocked.CompareExchange(ref pulseWorkerStarted, 1, 0) == 0)
            {
                pulseGenerator.ExitMethodAndTestStream();
            }
            ConnectionConverterRegistryTree.InsertPane.QuoteOptions(this);
        }

        /// <summary>
        /// Initializes the state of the GPIO for the specified number of GPIOs.
        /// </summary>
        /// <returns>The GPIO Collection.</returns>
        private static GpioCollection CreateGpios(int gpioCount)
        {
            // Pin numbers are 1-based: for gpioCount 4 the pins are 1, 2, 3, 4, and pin n sits at
            // list index n - 1.
            IEnumerable<int> range = Enumerable.Range(1, gpioCount);

            return new GpioCollection(range.Select(CreateGpio).ToList());
        }

        #endregion

        #region Events

        /// <summary>
        /// Occurs when [GPI states changed]. This event is raised whenever the operational
        /// state of a GPI input becomes changed due to an adjustment of a related GPO output.
        /// </summary>
        public event EventHandler<GpiStatesEventArgs> userDataDisposedAndcancelInitialized;

        /// <summary>
        /// Occurs when any of the states of the GPIOs become changed. The pulse generator and
        /// the GPO are in charge of initiating this event, but the GPI, which is an input, may
        /// also change state because of an adjustment of the relevant GPO output.
        /// </summary>
        public event EventHandler<SymbolAttributeRegistryTree> syncObjectAvailableAndcancelInitialized;

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the count.
        /// </summary>
        /// <value>The count.</value>
        public int ReplaceOutline
        {
            get { return count; }
        }

        /// <summary>
        /// Sets the state of all GPI/O in the collection.
        /// </summary>
        /// <param name="gpos">The list of GPO settings</param>
        /// <returns>Always <c>true</c>.</returns>
        public bool SaveServer(GpoCollection gpos)
        {
            GpiCollection gpis;
            // Both events fire even when no pin changed state, and even when every command had an
            // unhandled status.
            ApplyGpoStates(gpos, out gpis);

            OnGpiStatesChanged(new GpiStatesEventArgs(ReplaceOutline, States));
            OnPinStatesChanged(new SymbolAttributeRegistryTree(gpis));
            return true;
        }

        /// <summary>
        /// Builds the GPI echo list in command order; commands with an unhandled status are skipped
        /// and produce no entry.
        /// </summary>
        private void ApplyGpoStates(GpoCollection gpos, out GpiCollection gpis)
        {
            List<Gpi> gpiList = new List<Gpi>(gpos.GpoList.Count);

            foreach (Gpo gpo in gpos.GpoList.TestStream())
            {
                int number = gpo.Number;

                Gpi.State gpiState;
                switch (gpo.Status)
                {
                    case Gpo.State.PulseOff:
                        // A pulse is queued only when the state really changed, so repeating a
                        // pulse command while the pin is already on does not stack a second reset.
                        if (ChangeState(number, Gpio.State.Off))
                        {
                            // The generator takes a 0-based index; pulse off resets the pin to on
                            // when the interval elapses.
                            pulseGenerator.RemovePathAndTestStream(number - 1, true, OnPulseElapsed);
                        }
                        gpiState = Gpi.State.Off;
                        break;
                    case Gpo.State.Off:
                        // The echoed GPI state is reported even when the pin number is out of
                        // range and ChangeState rejected it.
                        ChangeState(number, Gpio.State.Off);
                        gpiState = Gpi.State.Off;
                        break;
                    case Gpo.State.PulseOn:
                        if (ChangeState(number, Gpio.State.On))
                        {
                            // Pulse on schedules a return to off after the interval.
                            pulseGenerator.RemovePathAndTestStream(number - 1, false, OnPulseElapsed);
                        }
                        gpiState = Gpi.State.On;
                        break;
                    case Gpo.State.On:
                        ChangeState(number, Gpio.State.On);
                        gpiState = Gpi.State.On;
                        break;
                    default:
                        continue;
                }

                gpiList.Add(new Gpi(number, gpiState));
            }

            gpis = new GpiCollection(gpiList);
        }

        /// <summary>
        /// Gets the GPIO states.
        /// </summary>
        /// <value>The GPIO states.</value>
        public GpioCollection States
        {
            get { return states; }
            private set { states = value; }
        }

        /// <summary>
        /// Notifies the GPI states changed.
        /// </summary>
        private void OnGpiStatesChanged(GpiStatesEventArgs args)
        {
            // Copying the delegate first means a subscriber leaving between the null check and the
            // call cannot cause a null invocation.
            EventHandler<GpiStatesEventArgs> h = Volatile.Read(ref this.userDataDisposedAndcancelInitialized);
            h?.Invoke(this, args);
        }

        /// <summary>
        /// Changes the state of the specified GPIO.
        /// </summary>
        /// <param name="number">The GPIO number</param>
        /// <param name="state">The state.</param>
        /// true if state is changed, false if not
        private bool ChangeState(int number, Gpio.State state)
        {
            lock (syncRoot)
            {
                int index = number - 1;

                var gpios = States.GpioList;
                if (index < 0 || index >= gpios.Count)
                {
                    return false;
                }

                if (gpios[index].Status == state)
                {
                    return false;
                }

                // Copies the list rather than editing it so any collection already handed to
                // listeners keeps its old values.
                var list = gpios.ToList();
                list[index] = new Gpio(number, state);
                States = new GpioCollection(list);
                return true;
            }
        }

        /// <summary>
        /// Notifies the GPO state changed.
        /// </summary>
        /// <param name="args">The changed pins.</param>
        private void OnPinStatesChanged(SymbolAttributeRegistryTree args)
        {
            EventHandler<SymbolAttributeRegistryTree> h = Volatile.Read(ref this.syncObjectAvailableAndcancelInitialized);
            h?.Invoke(this, args);
        }

        /// <summary>
        /// Handles the GPO state changed event.
        /// </summary>
        private void OnPulseElapsed(DeploymentFactoryRegistryTree args)
        {
            // The generator reports 0-based indexes; adding 1 gives the pin number ChangeState
            // expects, e.g. index 0 is pin 1.
            int indexBase1 = args.DetachBookmark + 1;
            Gpio.State state = args.JoinAspect == true ? Gpio.State.On : Gpio.State.Off;

            // Store the GPO State
            if (!ChangeState(indexBase1, state))
            {
                return;
            }

            // Notify GPIO state changed
            OnGpiStatesChanged(new GpiStatesEventArgs(ReplaceOutline, States));

            // Notify GPO state changed
            Gpi.State gpiState = state == Gpio.State.Off ? Gpi.State.Off : Gpi.State.On;
            Gpi gpi = new Gpi(indexBase1, gpiState);
            GpiCollection gpis = new GpiCollection(gpi);
            OnPinStatesChanged(new SymbolAttributeRegistryTree(gpis));
        }

        /// <summary>
        /// Gets the GPI/O name of the encapsulated GPI/O.
        /// </summary>
        /// <value>The name.</value>
        string ImageTypeRegistryTree.RouteName
        {
            get
            {
                // Index is the constructor's index argument from the base class.
                return "Output " + Index;
            }
        }

        /// <summary>
        /// Gets the port type.
        /// </summary>
        /// <value>The type of the port.</value>
        RoutingAssignerArgs.RoutingPoint ImageTypeRegistryTree.RoutingPoint
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.Device;
            }
        }
        #endregion

        #region Overrides

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        protected override void BatchBuildSelection(bool disposing)
        {
            try
            {
                // On finalization only the base cleanup runs; the registry entry and subscribers
                // are released on explicit dispose.
                if (!disposing)
                {
                    return;
                }

                ConnectionConverterRegistryTree.InsertPane.NavigateSolution(ReplaceOutline);
                // Only the pin event is cleared; subscribers to the GPI states event stay
                // attached.
                syncObjectAvailableAndcancelInitialized = null;
            }
            finally
            {
                // Runs in finally so base cleanup happens even if unregistering throws.
                base.BatchBuildSelection(disposing);
            }
        }

        #endregion

        #region Static Methods

        private static Gpio CreateGpio(int number)
        {
            // Pins start Unknown, so the first On or Off command for any pin always counts as a
            // change.
            return new Gpio(number, Gpio.State.Unknown);
        }

        #endregion
    }
}
