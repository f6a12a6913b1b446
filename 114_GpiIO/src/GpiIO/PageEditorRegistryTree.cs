/*
 * An input device that takes GPI data from its stream and folds it into its own GPIO state list.
 * On a real change it raises two events: one carrying all states, which the shared registry
 * collects, and one carrying only the changed input. Construction takes a fresh uid and registers
 * the device with the registry singleton; disposing unregisters it and detaches it from the
 * stream.
 */
using System;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.GpiIO
{
    public sealed class PageEditorRegistryTree : RegistryLayoutRegistryTree, IconProviderRegistryTree, FunctionInvokerRegistryTree<EmulatorTableRegistryTree, SymbolAttributeRegistryTree>, ProcessDesignerRegistryTree, ImageTypeRegistryTree, ResourceRegistryTree<int>, TemplateTokenRegistryTree
    {
        private readonly int uid;

        private readonly object syncRoot = new object();
        private GpioCollection states;
        private ProjectTypeRegistryTree<EmulatorTableRegistryTree, SymbolAttributeRegistryTree> stream;

        /// <summary>
        /// The uid must be taken before QuoteOptions, because the registry keys devices by
        /// ReplaceOutline. Registration comes last, so the device is fully built when the registry
        /// subscribes.
        /// </summary>
        public PageEditorRegistryTree(int index, int gpioCount) : base(index, gpioCount)
        {
            uid = WindowLoaderRegistryTree.InsertPane.LoadControl();
            States = CreateStates(gpioCount);
            SourceSummer = new PackageSettingsRegistryTree();
            SourceSummer.parentVersion += OnStreamData;
            WindowLoaderRegistryTree.InsertPane.QuoteOptions(this);
        }

        /// <summary>
        /// All states start Unknown, so the first On or Off report for each entry counts as a
        /// change. Example: count 3 gives Gpio 1, 2 and 3, all Unknown.
        /// </summary>
        private static GpioCollection CreateStates(int count)
        {
            return new GpioCollection(
                Enumerable.Range(1, count).Select(number => new Gpio(number, Gpio.State.Unknown)).ToList());
        }

        public int ReplaceOutline
        {
            get { return uid; }
        }

        public GpioCollection States
        {
            get { return states; }
            private set { states = value; }
        }

        public event EventHandler<GpoStatesEventArgs> userDataDisposedAndcancelInitialized;

        private void OnStatesChanged(GpoStatesEventArgs args)
        {
            var handler = userDataDisposedAndcancelInitialized;
            if (handler != null) handler(this, args);
        }

        public ProjectTypeRegistryTree<EmulatorTableRegistryTree, SymbolAttributeRegistryTree> SourceSummer
        {
            get { return stream; }
            private set { stream = value; }
        }

        /// <summary>
        /// Works on a copy of the state list and replaces States with a new collection only when
        /// something changed, so readers of the old collection never see it altered. SourceLeg is
        /// zero-based, so adding 1 gives the input number, and DestLeg selects the state slot.
        /// Example: SourceLeg 0 and DestLeg 2 apply input 1 to slot 2, which becomes Gpio 3. Both
        /// events fire while syncRoot is held.
        /// </summary>
        private void OnStreamData(object sender, DirectoryManagerRegistryTree<SymbolAttributeRegistryTree> args)
        {
            lock (syncRoot)
            {
                var gpios = States.GpioList.ToList();
                var inputs = args.Activity.Data as GpiCollection;
                var number = args.SourceLeg + 1;
                var change = ActivityOptionsRegistryTree.TestStream(gpios, args.DestLeg, inputs, number);
                if (change == null) return;
                States = new GpioCollection(gpios);
                OnStatesChanged(new GpoStatesEventArgs(ReplaceOutline, States));
                OnDataOut(new SymbolAttributeRegistryTree(new GpiCollection(change)));
            }
        }

        public event EventHandler<SymbolAttributeRegistryTree> currentLockAndcancelInitialized;

        private void OnDataOut(SymbolAttributeRegistryTree args)
        {
            var handler = currentLockAndcancelInitialized;
            if (handler != null) handler(this, args);
        }

        /// <summary>
        /// The name is built from the base Index, for example "Input 2".
        /// </summary>
        string ImageTypeRegistryTree.RouteName
        {
            get { return "Input " + Index; }
        }

        PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint ImageTypeRegistryTree.RoutingPoint
        {
            get { return PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Source; }
        }

        /// <summary>
        /// Cleanup runs only when disposing is true. The handler is detached before the stream is
        /// disposed, so no data arrives after cleanup starts. The base call sits in finally, so it
        /// runs even if unregistering throws.
        /// </summary>
        protected override void BatchBuildSelection(bool disposing)
        {
            try
            {
                if (!disposing) return;
                WindowLoaderRegistryTree.InsertPane.NavigateSolution(ReplaceOutline);
                var current = SourceSummer;
                if (current != null)
                {
                    current.parentVersion -= OnStreamData;
                    current.Dispose();
                }
                SourceSummer = null;
                userDataDisposedAndcancelInitialized = null;
            }
            finally
            {
                base.BatchBuildSelection(disposing);
            }
        }
    }
}
