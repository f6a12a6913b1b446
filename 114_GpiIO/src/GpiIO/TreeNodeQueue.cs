using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.GpiIO
{
    /// <summary>
    /// GPO Input service
    /// </summary>
    public sealed class TreeNodeQueue : RoutingEngine.DockingPaneStreamServerLayout, DiskInvoker
    {
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public TreeNodeQueue(int nextPropStore, int syncObjectCache)
            : base(nextPropStore, syncObjectCache)
        {
            // The identifier is taken from the shared input list before the instance registers
            // itself, so it is fixed before any event can carry it.
            PrintDrive = DialogToken.DisconnectAspect.QuoteReference();
            // The state list starts as one entry per pin, numbered from 1, all Unknown; a count of
            // zero gives an empty list.
            States = AttachDisk(syncObjectCache);
            // The pulse worker is one shared instance for every input, so all pulse timing runs on
            // one thread.
            ActivityInvoker = PRIRORA.UtilsLib.Singleton<ActivityInvoker>.Instance;
            // Each new input starts the worker again, and every call creates one more thread.
            ActivityInvoker.GenerateView();
            // Registration comes last, so the manager never lists an input whose states are not
            // set.
            DialogToken.DisconnectAspect.UncheckMethod(this);
        }

        /// <summary>
        /// The method is used to create an array with the count.
        /// </summary>
        private static PRIRORA.NetworkTypes.GpioLib.GpioCollection AttachDisk(int nextPropStore)
        {
            // Pin numbers run from 1 to the count, matching the 1-based numbers used by
            // DisableForm.
            var second = Enumerable.Range(1, nextPropStore);

            return new PRIRORA.NetworkTypes.GpioLib.GpioCollection((from i in second select ResolveVector(i)).ToList());
        }

        #endregion

        #region GPIO Members

        private readonly ActivityInvoker ActivityInvoker;

        /// <summary>
        /// Backing storage of the GPIO states
        /// </summary>
        private GpioCollection activeWrapperAndsyncObjectCache;

        /// <summary>
        /// The synchobject for the state updates
        /// </summary>
        private readonly object handlerAndsyncObjectCache = new object();

        #region States

        /// <summary>
        /// The identifier of the instance
        /// </summary>
        public int PrintDrive { get; }

        /// <summary>
        /// Updates the current state of the GPIOs.
        /// </summary>
        /// <param name="nextPropStore">The new state of the GPIs</param>
        public bool NavigateImage(GpoCollection nextPropStore)
        {
            // Only the pins this call converted go here, while States holds every pin.
            GpiCollection syncObjectCache;

            // States is updated before either event is raised, so handlers read the new values.
            ToggleRegistry(nextPropStore, out syncObjectCache);

            // Raise the event
            SearchXmlFile(new GpiStatesEventArgs(PrintDrive, States));

            // Raise the event
            ReduceGroup(new PluginEventArgs(syncObjectCache));

            // Always true, even when no pin changed state.
            return true;
        }

        /// <summary>
        /// Converts the  GPO collection to a GPI collection
        /// </summary>
        private void ToggleRegistry(GpoCollection nextPropStore, out GpiCollection syncObjectCache)
        {
            var num = nextPropStore.GpoList.Count;

            var listSource = new List<Gpi>(num);

            // Outputs with a state outside the four handled ones are skipped and add no input.
            foreach (var gpo in ToolboxOptionsServerLayout.LoadPage<Gpo>(nextPropStore.GpoList))
            {
                var number = gpo.Number;

                Gpi.State state;

                switch (gpo.Status)
                {
                    case Gpo.State.Pulsed:
                        // A pulse sets the pin low first, and the return to high is queued only if
                        // this call changed it, so repeated pulses on an already low pin queue
                        // nothing.
                        if (DisableForm(number, Gpio.State.Low))
                        {
                            // Tells the pulsegenerator to raise the pin if it should be
                            ActivityInvoker.FreePage(number - 1, true, ExtractNode);
                        }
                        // The pulse is reported as low at once, and the high edge arrives later
                        // through ExtractNode.
                        state = Gpi.State.Low;
                        break;


                    case Gpo.State.Low:
                        DisableForm(number, Gpio.State.Low);
                        state = Gpi.State.Low;
                        break;


                    // A stretched output is the mirror of a pulse: it goes high now and is queued
                    // to return low.
                    case Gpo.State.Stretched:
                        if (DisableForm(number, Gpio.State.High))
                        {
                            // Tells the pulsegenerator to raise the pin if it should be
                            ActivityInvoker.FreePage(number - 1, false, ExtractNode);
                        }
                        state = Gpi.State.High;
                        break;


                    case Gpo.State.High:
                        DisableForm(number, Gpio.State.High);
                        state = Gpi.State.High;
                        break;

                    default:
                        continue;
                }
                //Create the GPI
                listSource.Add(new Gpi(number, state));

            }

            // The list may be shorter than the input when outputs were skipped.
            syncObjectCache = new GpiCollection(listSource);
        }

        #endregion States

        #region StatesChanged

        /// <summary>
        /// Local storage of the collection of available GPIs
        /// </summary>
        public GpioCollection States
        {
            get { return activeWrapperAndsyncObjectCache; }
            private set { activeWrapperAndsyncObjectCache = value; }
        }

        /// <summary>
        /// Event raised when state of any of the GPIs have changed
        /// </summary>
        public event EventHandler<GpiStatesEventArgs> valuesMapAndsyncObjectCache;

        /// <summary>
        /// Raise the GpioStatesChanged event
        /// </summary>
        /// <param name="nextPropStore">The arguments to the GpiStatesEvent</param>
        private void SearchXmlFile(GpiStatesEventArgs nextPropStore)
        {
            // Copying the delegate first means a handler removed on another thread cannot cause a
            // null call.
            var targetSource = valuesMapAndsyncObjectCache;

            if (targetSource != null) targetSource(this, nextPropStore);
        }
        #endregion StatesChanged
        #region StateChanged

        /// <summary>
        /// Update the of the specified GPIO if changed
        /// </summary>
        /// <param name="nextPropStore">The index of the GPIO</param>
        /// <param name="syncObjectCache">The new state of the GPIO</param>
        private bool DisableForm(int nextPropStore, Gpio.State syncObjectCache)
        {
            // Convert from offset 1 to offset 0
            var activeManager = nextPropStore - 1;

            // Get the list of available Gpios
            ReadOnlyCollection<Gpio> wrapperDisposed;
            List<Gpio> firstName;

            // The lock covers the read, the compare and the replace, so the pulse thread and
            // callers cannot lose each other's updates.
            lock (handlerAndsyncObjectCache)
            {
                wrapperDisposed = States.GpioList;

                // Pin numbers out of range, including 0 and negative numbers, are ignored and
                // count as unchanged.
                if (activeManager >= 0 && activeManager < wrapperDisposed.Count)
                {
                    if (wrapperDisposed[activeManager].Status != syncObjectCache)
                    {
                        // GpioList is read-only, so a changed copy is built and States is swapped
                        // whole; readers outside the lock see the old list or the new one, never a
                        // mix.
                        firstName = wrapperDisposed.ToList();

                        // Replace the selected GPOService instance with an updated state.
                        firstName[activeManager] = new Gpio(nextPropStore, syncObjectCache);

                        // Assign back to the States collection
                        States = new PRIRORA.NetworkTypes.GpioLib.GpioCollection(firstName);

                        // State updated
                        return true;
                    }
                }

                // State not updated
                return false;
            }
        }

        #endregion StatesChanged

        #region PulseChanged

        /// <summary>
        /// Event raised when the GPO outputs have changed
        /// </summary>
        public event System.EventHandler<PluginEventArgs> pathCacheAndsyncObjectCache;

        /// <summary>
        /// Raises the GpoOutputChanged event
        /// </summary>
        private void ReduceGroup(PluginEventArgs nextPropStore)
        {
            var targetSource = pathCacheAndsyncObjectCache;
            if (targetSource != null) targetSource(this, nextPropStore);
        }
        /// <summary>
        /// Callback to be called when the gpi should return to low.
        /// </summary>
        /// <param name="nextPropStore">The position to be changed</param>
        private void ExtractNode(EditorResolver nextPropStore)
        {
            // The worker was given index number - 1, so 1 is added back to get the pin number, for
            // example index 2 gives pin 3.
            var i = nextPropStore.SearchPartition + 1;

            // Update the current GPIO and return TRUE if changed.
            var syncObjectCache = (nextPropStore.DeployIcon) ? Gpio.State.High : Gpio.State.Low;
            // If the pin was already set to this state again in the meantime, no events are
            // raised.
            if (!DisableForm(i, syncObjectCache)) return;

            // Raise events only if changed
            SearchXmlFile(new GpiStatesEventArgs(PrintDrive, States));

            // Convert the GPO state to to GPI state
            var gpiState = syncObjectCache == Gpio.State.High ? Gpi.State.High : Gpi.State.Low;

            // Create the new GPI
            var data = new Gpi(i, gpiState);

            // Raise the event
            ReduceGroup(new PluginEventArgs(new GpiCollection(data)));
        }

        #endregion PulseChanged

        #endregion GPIO Members

        #region SolraLorInstance Members

        /// <summary>
        /// The instance identifier
        /// </summary>
        string RoutingEngine.FormSetServerLayout.JoinEditor
        {
            get
            {
                // Index comes from the base class.
                return "Output " + Index;
            }
        }

        /// <summary>
        /// The diagnostic route flag
        /// </summary>
        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingEngine.FormSetServerLayout.DisableDevice
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Gpio; }
        }

        #endregion SolraLorInstance Members

        #region IDisposable Members

        /// <summary>
        /// Release unmanaged resources
        /// </summary>
        protected override void CopyBookmark(bool nextPropStore)
        {
            try
            {
                // Managed cleanup runs only on explicit dispose; the base cleanup always runs,
                // even if leaving the manager throws.
                if (nextPropStore)
                {
                    // Remove from the manager
                    DialogToken.DisconnectAspect.GenerateDockingPane(PrintDrive);

                    // Disposed event
                    pathCacheAndsyncObjectCache = null;
                }
            }
            finally
            {
                base.CopyBookmark(nextPropStore);
            }
        }

        static PRIRORA.NetworkTypes.GpioLib.Gpio ResolveVector(int nextPropStore)
        {
            return new PRIRORA.NetworkTypes.GpioLib.Gpio(nextPropStore, PRIRORA.NetworkTypes.GpioLib.Gpio.State.Unknown);
        }

        #endregion
    } // TreeNodeQueue definition
} // Namespace GpiIO
