/*
 * Holds the output-side GPO state and changes it in three ways: NavigateMenuItem resets to the
 * initial states, SearchTextFile applies GPO packets, and routed inputs arrive through the
 * SourceSummer event. Each path takes syncRoot and works on a copy of States. A helper finds what
 * changed, and if anything did, the path stores the copy through ExitContext. It then calls the
 * subclass's CloseDatabase, republishes the full state and raises the change event. Disposing with
 * rebuild set unhooks and disposes SourceSummer. As a routing endpoint it reports "Output" and
 * Dest.
 */
namespace PRIRORA.GpiIO
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.NetworkTypes.GpioLib;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.RoutingEngine;

    public abstract class BuilderConverterRegistryTree :

        StoreTypeRegistryTree<GpoStatesEventArgs>,
        GpiIO.IconProviderRegistryTree,
        RoutingEngine.ImageTypeRegistryTree
    {
        /// <summary>
        /// Built once from n and never changed afterwards. NavigateMenuItem reapplies it.
        /// </summary>
        private readonly GpioCollection initialStates;

        /// <summary>
        /// Serialises all state changes and the FormatEmulator refresh, so the read, compare, store
        /// and publish steps never interleave.
        /// </summary>
        private readonly object syncRoot = new object();


        #region Start / End

        /// <summary>
        /// Constructor
        /// </summary>
        protected BuilderConverterRegistryTree(int n)
            : base(n)
        {
            // For n = 3 this holds Gpio 1, 2 and 3, each Off. Enumerable.Range starts at 1, so no
            // Gpio numbered 0 exists.
            initialStates = CreateInitialStates(n);
            SourceSummer = new PackageSettingsRegistryTree();
            // Routed input changes reach this object only through this subscription, which
            // BatchBuildSelection removes.
            SourceSummer.parentVersion += OnRoutedInputChanged;
        }


        private static GpioCollection CreateInitialStates(int n)
        {
            return new GpioCollection(
                Enumerable.Range(1, n).Select(CreateGpio).ToList());
        }


        protected abstract void CloseDatabase();
        #endregion


        public ProjectTypeRegistryTree<EmulatorTableRegistryTree, GpiIO.SymbolAttributeRegistryTree> SourceSummer { get; private set; }

        event EventHandler<SymbolAttributeRegistryTree> gpoChanged;

        /// <summary>
        /// Notify client of a change in our GPO state.
        /// </summary>
        public event EventHandler<SymbolAttributeRegistryTree> currentLockAndcancelInitialized
        {
            add { gpoChanged += value; }
            remove { gpoChanged -= value; }
        }


        /// <summary>
        /// Notify client of a change in our GPO state.
        /// </summary>
        private void OnGpoChanged(SymbolAttributeRegistryTree urlList)
        {
            EventHandler<SymbolAttributeRegistryTree> handler = this.gpoChanged;
            if (handler != null)
            {
                handler(this, urlList);
            }
        }

        /// <summary>
        /// Return all GPOs to their initial state.
        /// </summary>
        public void NavigateMenuItem()
        {
            // This goes through the same change check, so pins already at their initial state
            // raise no event.
            ApplyStates(initialStates);
        }

        public void SearchTextFile(GpoCollection packets)
        {
            var gpoList = packets.GpoList;
            // A Gpo that is Off stays Off, and every other Gpo status becomes Low.
            var list = gpoList.Select(ToGpio).ToList();
            ApplyStates(new GpioCollection(list));
        }

        public void FormatEmulator()
        {
            lock (syncRoot)
            {
                // Unlike the other paths, this calls the subclass and republishes without checking
                // for a change.
                CloseDatabase();

                ReplaceDrive(new GpoStatesEventArgs(States));
            }
        }

        private void ApplyRoutedChange(int destLeg, GpiCollection data, int sourceLeg)
        {
            List<Gpio> physical;
            int num;
            PRIRORA.NetworkTypes.GpioLib.Gpi changed;

            lock (this.syncRoot)
            {
                // Map the changes onto the internal array
                physical = States.GpioList.ToList();

                // The helper receives the source leg plus one, so for example leg 0 is passed as
                // 1.
                num = (sourceLeg + 1);
                changed = ActivityOptionsRegistryTree.TestStream(physical, destLeg, data, num);
                // A null result means the routed input changed nothing, so nothing is stored or
                // published.
                if (changed == null) return;

                ExitContext(physical);
                CloseDatabase();
                ReplaceDrive(new GpoStatesEventArgs(States));

                // Handlers run while syncRoot is held. A handler on another thread that calls back
                // into these methods would block until this handler returns.
                this.OnGpoChanged(new GpiIO.SymbolAttributeRegistryTree(new GpiCollection(changed)));
            }
        }

        private void ApplyStates(GpioCollection ioData)
        {
            lock (syncRoot)
            {
                // Maintain a list of changed GPIOs
                var actual = States.GpioList.ToList();
                var claimed = ActivityOptionsRegistryTree.ConnectWindow(actual, ioData.GpioList);
                // An empty change list stops here, before ExitContext, so the stored state and
                // subscribers are left as they were.
                if (claimed.Count == 0) return;

                // ExitContext comes before CloseDatabase and ReplaceDrive, so both see the updated
                // copy rather than the old state.
                ExitContext(actual);
                CloseDatabase();
                ReplaceDrive(new GpoStatesEventArgs(States));

                this.OnGpoChanged(new SymbolAttributeRegistryTree(new GpiCollection(claimed)));
            }
        }

        private void OnRoutedInputChanged(object sender, DirectoryManagerRegistryTree<GpiIO.SymbolAttributeRegistryTree> ioData0)
        {
            var ioData = ioData0.Activity.Data as GpiCollection;
            int sourceLeg = ioData0.SourceLeg;
            int destLeg = ioData0.DestLeg;

            // The legs are passed through in destination, data, source order to match
            // ApplyRoutedChange.
            this.ApplyRoutedChange(destLeg, ioData, sourceLeg);
        }


        string RoutingEngine.ImageTypeRegistryTree.RouteName
        {
            get { return "Output"; }
        }

        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint RoutingEngine.ImageTypeRegistryTree.RoutingPoint
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Dest; }
        }


        #region IDisposable Members

        /// <summary>
        /// Release resources
        /// </summary>
        protected override void BatchBuildSelection(bool rebuild)
        {
            try
            {
                // When rebuild is false, only the base call in the finally block runs.
                if (!rebuild) return;
                if (SourceSummer != null)
                {
                    // The handler is unhooked before Dispose, so no further routed change can
                    // reach this object while it is torn down.
                    SourceSummer.parentVersion -= OnRoutedInputChanged;
                    SourceSummer.Dispose();
                }
                SourceSummer = null;
            }
            finally
            {
                // The finally block runs the base release even if disposing SourceSummer throws.
                base.BatchBuildSelection(rebuild);
            }
        }

        #endregion


        #region Privates

        /// <summary>
        ///  Initialize a Gpio of the GpioCollection
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        private static Gpio CreateGpio(int number)
        {
            return new Gpio(number, Gpio.State.Off);
        }

        private static Gpio ToGpio(Gpo physical)
        {
            return new Gpio(physical.Number, physical.Status == Gpo.State.Off ? Gpio.State.Off : Gpio.State.Low);
        }


        public override string ToString()
        {
            return String.Format("GPI Output: {0}", base.ToString());
        }
        #endregion
    }
}
