/*
 * ViewQueue is a virtual GPIO port that takes its port number from the shared ResourceLayout
 * instance. On construction it sets every pin to Unknown, creates a ComponentFactory as its
 * command source, listens to that source's activeFont event, and registers with ResourceLayout,
 * which then watches its valuesList. Each set command is applied under stateLock to a copy of the
 * states. Only a real change replaces States and raises valuesList with the full snapshot and
 * optionsID with the one changed pin. Disposing unregisters the port and detaches and disposes the
 * source.
 */
using System;
using System.Linq;
using PRIRORA.TalbeVik;
using System.Threading;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.UtilsLib;
using PRIRORA.RoutingEngine;
namespace PRIRORA.GpiIO
{
    #region Class GPIoHandler
    public sealed class ViewQueue: ProjectTypeAspectToken, EditorConverter, DeviceResolverAspectToken<TreeNodeSerializer, ComponentTree>
    {

        #region Private Members

        // virtual port number
        private readonly int virtualPortNumber;

        private readonly object stateLock = new object();

        private GpioCollection states;
        private MemoryConverterAspectToken<TreeNodeSerializer, ComponentTree> source;

        #endregion
        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        public ViewQueue(int id, int count) :
            base(id, count)
        {
            //
            // Allocate virtual port number
            //
            virtualPortNumber = ResourceLayout.SortPlugin.UncheckAction();

            // Pins start Unknown rather than Open, so the first command for a pin counts as a
            // change whether it asks for Open or Closed.
            States = CreateInitialStates(count);

            SourceSummer = new ComponentFactory();
            SourceSummer.activeFont += OnSetStates;

            // Registration comes last, once the port number, states and source exist.
            // ResourceLayout keys the device by SortSymbol and throws if that number is already
            // registered.
            ResourceLayout.SortPlugin.ExitXmlFile(this);
        }

        private static GpioCollection CreateInitialStates(int count)
        {
            var enumerable = Enumerable.Range(1, count);

            return new GpioCollection(enumerable.Select(CreateInitialGpio).ToList());
        }
        #endregion
        #region SetValue Response Handling

        // query event
        public event EventHandler<GpoStatesEventArgs> valuesList;

        private void RaiseValuesList(GpoStatesEventArgs e)
        {
            EventHandler<GpoStatesEventArgs> handler = this.valuesList;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Process "SetValue" UIDs
        /// </summary>
        private void OnSetStates(object sender, OptionsSettingsAspectToken<ComponentTree> e)
        {
            // stateLock makes commands run one at a time, so two commands cannot copy the same old
            // state and overwrite each other's change.
            var lockCache = this.stateLock;
            var gotLock = false;
            try
            {
                Monitor.Enter(lockCache, ref gotLock);

                // Copy out current state
                var gpis = this.States.GpioList.ToList();

                var gpiCollection = e.Activity.Data as GpiCollection;

                // SourceLeg is 0-based, so leg 0 looks up the Gpi numbered 1. DestLeg is passed on
                // as the 0-based index of the pin to change.
                int num = e.SourceLeg + 1; // gpio num is 1 based

                // Get GPIo from port info
                Gpi gpi = AddinTree.AttachFile(gpis, e.DestLeg, gpiCollection, num);
                // A null result means DestLeg is past the last pin, no Gpi has that number, or the
                // pin is already in the requested state. In each case States stays as it was and
                // no event is raised.
                if (null == gpi)
                    return;

                // The edited copy becomes a new collection, so a collection handed out earlier
                // through States keeps its old list.
                this.States = new GpioCollection(gpis);

                // valuesList gets every pin of this port keyed by SortSymbol, while optionsID gets
                // only the changed pin. Both are raised while stateLock is still held.
                RaiseValuesList(new GpoStatesEventArgs(SortSymbol, States));
                RaiseOptionsID(new ComponentTree(new GpiCollection(gpi)));
            }
            finally
            {
                if (gotLock) Monitor.Exit(lockCache);
            }
        }

        // button push generated server command 
        public event EventHandler<ComponentTree> optionsID;

        private void RaiseOptionsID(ComponentTree e)
        {
            EventHandler<ComponentTree> optionsId = this.optionsID;
            if (optionsId != null)
                optionsId(this, e);
        }

        #endregion
        #region External Accessors

        /// <summary>
        /// Accessor.
        /// </summary>
        public int SortSymbol
        {
            get
            {
                return virtualPortNumber;
            }
        }

        /// <summary>
        /// Accessor.
        /// </summary>
        public GpioCollection States
        {
            get
            {
                return states;
            }
            private set
            {
                states = value;
            }
        }

        public MemoryConverterAspectToken<TreeNodeSerializer, ComponentTree> SourceSummer
        {
            get
            {
                return source;
            }
            private set
            {
                source = value;
            }
        }

        #endregion
        #region Virtual Port Interface
        string StreamSerializerAspectToken.CleanRegistry
        {
            get
            {
                return "Input " + base.AllocateTreeNode;
            }
        }

        RoutingPoint StreamSerializerAspectToken.LoadPartition
        {
            get
            {
                return RoutingPoint.DestPort;
            }
        }
        #endregion
        #region IDisposable override
        protected override void JoinAction(bool disposing)
        {
            try
            {
                // Nothing is released on the finalizer path, but the finally block still runs the
                // base step.
                if (!disposing)
                    return;

                // fre virtual port
                ResourceLayout.SortPlugin.SearchComponent(SortSymbol);

                // remove set state command handling from loader 
                var currentSource = this.SourceSummer;
                // SourceSummer is set to null after the first dispose, so a second Dispose skips
                // detaching and disposing the source.
                if (null != currentSource)
                {
                    currentSource.activeFont -= OnSetStates;

                    currentSource.Dispose();
                }

                this.SourceSummer = null;

                this.valuesList = null;
            }

            finally
            {
                // The finally block makes the base step run even if unregistering or disposing the
                // source throws.
                base.JoinAction(disposing);
            }
        }
        #endregion
        static Gpio CreateInitialGpio(int number)
        {
            return new Gpio(number, Gpio.State.Unknown);
        }
    }

    #endregion Class ViewQueue
}
