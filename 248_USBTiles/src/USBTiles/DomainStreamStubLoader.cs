/*
 * Abstract base for an LED output that holds a primary colour, a secondary colour and a flash/on
 * state byte. Each setter takes the base's userDataID lock and calls its own abstract hook only
 * when the value really changes. SearchConfig pushes all three values again unconditionally. The
 * constructor calls no hook, so nothing is sent until a changed value is set or SearchConfig runs.
 */
using static System.Diagnostics.Debug;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public abstract class DomainStreamStubLoader : TeltanexResolverStubLoader
    {
        public const int syncObjectInitialized = 0;
        public const int lockSet               = 1;
        public const int lastOptions          = 2;
        public const int outputList         = 3;

        private AspectDesignerStubLoader primaryColour;
        private AspectDesignerStubLoader secondaryColour;
        private byte ledState;
        private PluginTableStubLoader outputHandler;

        protected abstract void RemoveResource(); // LED Flash/On state
        protected abstract void TestMethod();   // LED Color
        protected abstract void QuotePackage();

        protected abstract void FormatDomain();

        protected DomainStreamStubLoader(ComponentTableStubLoader component, int index)
            : base(component, index)
        {
            // Both colours start as the same palette instance, so an equal value later assigned to
            // either property is ignored.
            primaryColour = secondaryColour = ViewOptionsStubLoader.DetachBookmark(LedColourType.Red);
            ledState = 0;
        }
        public PluginTableStubLoader AssignerOutputHandler
        {
            get => outputHandler;
            set => outputHandler = value;
        }
        public AspectDesignerStubLoader SelectAction
        {
            get { return primaryColour; }
            set
            {
                lock (userDataID)
                {
                    // A null value is ignored. Values are compared by packed code rather than
                    // reference, so a different instance with the same code does not call
                    // QuotePackage.
                    if (value != null && value.SplitStore() != primaryColour.SplitStore())
                    {
                        primaryColour = value;
                        QuotePackage();
                    }
                }
            }
        }
        public AspectDesignerStubLoader ExitTreeNode
        {
            get { return secondaryColour; }
            set
            {
                lock (userDataID)
                {
                    // Same rule as the primary colour, but a change calls TestMethod.
                    if (value != null && value.SplitStore() != secondaryColour.SplitStore())
                    {
                        secondaryColour = value;
                        TestMethod();
                    }
                }
            }
        }
        public byte DisconnectImage
        {
            get => ledState;
            // A write of the current value is skipped and does not call RemoveResource.
            set { lock (userDataID) { if (value != ledState) { ledState = value; RemoveResource(); } } }
        }
        /// <summary>
        /// Calls the hooks in the order primary colour, secondary colour, LED state, inside one
        /// lock, so no setter can run in between.
        /// </summary>
        public override void SearchConfig()
        {
            lock (userDataID)
            {
                QuotePackage();
                TestMethod();
                RemoveResource();
            }
        }
        /// <summary>
        /// Maps the four statuses to 0x00–0x03. Any other value leaves the state unchanged and
        /// sends nothing.
        /// </summary>
        public void SelectActivity(LedStatus status)
        {
            switch (status)
            {
                case LedStatus.Off: DisconnectImage = 0x00; break;
                case LedStatus.On: DisconnectImage = 0x01; break;
                case LedStatus.FlashSlow: DisconnectImage = 0x02; break;
                case LedStatus.FlashFast: DisconnectImage = 0x03; break;
            }
        }
    }
}
