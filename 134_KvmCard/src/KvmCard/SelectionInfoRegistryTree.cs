/*
 * Carries GPIO states in both directions between a KVM card and the assigner. SortForm turns a
 * 16-bit GPI word for bank 0 or 1 into GPIs 1–16 or 17–32 and sends them through the inputs
 * control. The outputs listener receives GPO collections from the server function. RebuildImage
 * packs each collection back into two 16-bit words and writes them to the card with QuoteDisk.
 * DisconnectDialog assigns both controls by name, once. The latest collection in each direction is
 * kept so that it can be replayed and printed to the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.Severity;

namespace KvmCard
{
    class SelectionInfoRegistryTree
    {
        /// <summary>
        /// Both values are used elsewhere as 12-channel counts: one for the TSP1 style and one for
        /// the TSP2 style and the input tree.
        /// </summary>
        public const int urlList = 12;
        public const int cancelInitialized = 12;

        private readonly NodeEditorRegistryTree card;
        private readonly SeverityTraceSource trace;

        private readonly StoreScopeRegistryTree inputsControl;
        private readonly EventAssignerControl outputsListener;
        /// <summary>
        /// Set by DisconnectDialog so that repeated calls do not assign again; SplitStore reports
        /// it.
        /// </summary>
        private bool assigned;
        /// <summary>
        /// Null until the server has sent GPO states; QuoteSymbol and CheckMenuItem depend on this.
        /// </summary>
        private GpioCollection lastReceivedOutputStates;
        private GpioCollection lastSentInputStates;

        public SelectionInfoRegistryTree(NodeEditorRegistryTree card, SeverityTraceSource trace)
        {
            this.card = card;
            this.trace = trace;
            this.inputsControl = new StoreScopeRegistryTree(this);
            this.outputsListener = new EventAssignerControl("KvmCardOutputsListener", AssignerRegularity.Millisecond, AssignerRegularityHelper.Min(AssignerRegularity.Millisecond), 0);
            this.outputsListener.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnOutputsDisplayChanged);
        }

        internal GpioCollection LastSentInputStates
        {
            get
            {
                return this.lastSentInputStates;
            }
            private set
            {
                this.lastSentInputStates = value;
            }
        }

        internal bool SplitStore()
        {
            return this.assigned;
        }

        internal void DisconnectDialog()
        {
            if (this.assigned)
            {
                return;
            }
            this.trace.TraceInformation("Assigning inputs and outputs Controls to server.");
            // Both controls are bound by name to functions outside this container;
            // "KvmCardInputsDriver" matches the function that ActivatorLoaderRegistryTree creates.
            Assigner.TheAssigner.AssignByName(this.inputsControl.Id, AssignerControlLocation.Internal, "KvmCardInputsDriver", AssignerRegularity.Millisecond, AssignerRegularityHelper.Min(AssignerRegularity.Millisecond), 0, AssignerFunctionLocation.OutsideThisContainer);
            Assigner.TheAssigner.AssignByName(this.outputsListener.Id, AssignerControlLocation.Internal, "KvmCardOutputsDriver", AssignerRegularity.Millisecond, AssignerRegularityHelper.Min(AssignerRegularity.Millisecond), 0, AssignerFunctionLocation.OutsideThisContainer);
            this.assigned = true;
        }

        public int SortForm(ushort gpiOffset, ushort gpiStates)
        {
            this.trace.TraceEvent(TraceEventType.Information, 0, "Got GPI data {0} 0x{1:x4}", new object[]
            {
                gpiOffset,
                gpiStates
            });
            int first;
            int last;
            // The offset selects the bank. Any value other than 0 or 1 throws before anything is
            // sent or stored.
            if (gpiOffset == 0)
            {
                first = 1;
                last = 16;
            }
            else
            {
                if (gpiOffset != 1)
                {
                    throw new ArgumentOutOfRangeException("gpiOffset", string.Format("gpiOffset {0} is out of range", gpiOffset));
                }
                first = 17;
                last = 32;
            }
            List<Gpio> list = new List<Gpio>();
            for (int i = first; i <= last; i++)
            {
                // Bit 0 maps to the lowest-numbered GPI of the bank. For example, offset 1 with
                // states 0x0005 gives 17 High, 18 Low, 19 High and 20–32 Low.
                Gpio.State state = ((int)gpiStates & 1) == 0 ? Gpio.State.Low : Gpio.State.High;
                list.Add(new Gpio(i, state));
                gpiStates >>= 1;
            }
            GpioCollection gpioCollection = new GpioCollection(list);
            // The inputs control sends only after it has been prepared. The collection is also
            // stored so that Prepare can replay it.
            this.inputsControl.CleanProject(gpioCollection);
            this.LastSentInputStates = gpioCollection;
            // Always 16, the number of GPIs decoded from one word.
            return 16;
        }

        private void OnOutputsDisplayChanged(object sender, ValueEventArgs e)
        {
            // Events that are not GPIO collections are dropped and leave the stored output state
            // unchanged.
            GpioCollectionValueEventArgs gpioCollectionValueEventArgs = e as GpioCollectionValueEventArgs;
            if (gpioCollectionValueEventArgs != null)
            {
                this.trace.TraceInformation("Received GPO states from server Function.");
                this.lastReceivedOutputStates = gpioCollectionValueEventArgs.GpioCollection;
                this.RebuildImage(gpioCollectionValueEventArgs.GpioCollection);
            }
        }

        /// <summary>
        /// Writes the last GPO states to the card again; it does nothing until states have arrived
        /// from the server.
        /// </summary>
        internal void QuoteSymbol()
        {
            if (this.lastReceivedOutputStates != null)
            {
                this.RebuildImage(this.lastReceivedOutputStates);
            }
        }

        internal void RebuildImage(GpioCollection gpioCollection)
        {
            ushort num = 0;
            // Counting down while shifting left puts GPO 16 in bit 15 and GPO 1 in bit 0, the
            // reverse of SortForm. For example, only GPOs 1 and 3 High gives 0x0005.
            for (int i = 16; i >= 1; i--)
            {
                num <<= 1;
                if (gpioCollection.GetGpioState(i) == Gpio.State.High)
                {
                    num |= 1;
                }
            }
            this.trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM GPO states {0} 0x{1:x4}", new object[]
            {
                0,
                num
            });
            this.card.QuoteDisk(0, num);
            num = 0;
            for (int i = 32; i >= 17; i--)
            {
                num <<= 1;
                if (gpioCollection.GetGpioState(i) == Gpio.State.High)
                {
                    num |= 1;
                }
            }
            this.trace.TraceEvent(TraceEventType.Information, 0, "Updating KVM GPO states {0} 0x{1:x4}", new object[]
            {
                1,
                num
            });
            // Bank 0 is always written before bank 1, one call per 16-GPO word.
            this.card.QuoteDisk(1, num);
        }

        /// <summary>
        /// Prints to the console with the given prefix; the message differs when no GPI data has
        /// come from the card.
        /// </summary>
        internal void ResolveDockingPane(string indent)
        {
            if (this.LastSentInputStates != null)
            {
                Console.WriteLine("{0}GPI States {1}", indent, this.LastSentInputStates);
                return;
            }
            Console.WriteLine("{0}GPI States unknown (no data received from KVM card)", indent);
        }

        /// <summary>
        /// Like ResolveDockingPane, but prints the last GPO states received from the server.
        /// </summary>
        internal void CheckMenuItem(string indent)
        {
            if (this.lastReceivedOutputStates != null)
            {
                Console.WriteLine("{0}GPO States {1}", indent, this.lastReceivedOutputStates);
                return;
            }
            Console.WriteLine("{0}GPO States unknown (no data received from server)", indent);
        }
    }
}
