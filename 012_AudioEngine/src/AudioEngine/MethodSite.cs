namespace AudioEngine
{
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.Blacklight;
    using PRIRORA.IoLib;
    using PRIRORA.IoLib.Memory;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Stereo identification tone generator block: two routed channels, a switch-in state, an ident
    /// type, a gain and a generate flag, all mirrored to the engine through numbered messages.
    /// </summary>
    public class MethodSite : MemoryManager, DirectoryContext
    {
        /// <summary>
        /// Whether or not the generator is switched in
        /// </summary>
        private bool inState;

        /// <summary>
        /// I/O routing for each blacklight channel
        /// </summary>
        private readonly int[] ioRoute = new int[2];

        /// <summary>
        /// One or two channel stereo ident type
        /// </summary>
        private StereoIdentType identType;

        /// <summary>
        /// Gain, from -20dB to 20dB
        /// </summary>
        private float gain;

        /// <summary>
        /// True to generate, false to disable
        /// </summary>
        private bool generate;

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodSite" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="nextIndex">The next index.</param>
        public MethodSite(ComponentSerializer context, int nextIndex)
            : base(context, nextIndex, 7906, ResourceQueue.messageInitialized)
        {
            // The constructor runs the same reset as a later reset request, so a new instance
            // starts with both inputs on the default source and both routes at -1.
            this.CheckProject();
        }

        /// <summary>
        /// Resets the state to its defaults.
        /// </summary>
        public override sealed void CheckProject()
        {
            // Both input routes start at the same default source; the saved-state export writes
            // these two values straight after the switch-in flag.
            this.timerInstance[0] = ResourceQueue.syncObjectCache;
            this.timerInstance[1] = ResourceQueue.syncObjectCache;

            this.inState = false;
            this.gain = 0;
            this.generate = false;
            this.identType = default(StereoIdentType);

            // -1 marks a channel with no I/O route, matching the lowest value of StubLayout.
            this.ioRoute[0] = -1;
            this.ioRoute[1] = -1;
        }

        /// <summary>
        /// Begins an export of all items generated at this time.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void AttachAddin(ComponentSerializer context)
        {
            // The export is built under the same lock the setters take, so a setter running on
            // another thread cannot leave the packet holding a mix of old and new values.
            lock (this.filterInitialized)
            {
                // Field order in this packet is the saved-state layout; adding, removing or
                // reordering a write changes what a reader of message 7900 sees.
                var packet = ImageHelper.PrintStub(7900, 128);
                packet.InsertSymbol((uint)this.ExitDatabase);
                packet.UncheckMethod(this.firstName);
                packet.UncheckMethod(this.inState);
                packet.InsertSymbol((uint)this.timerInstance[0]);
                packet.InsertSymbol((uint)this.timerInstance[1]);
                // The enum and the routes go out as ints and the gain as a float, so a changed
                // enum value or route number changes the stored data.
                packet.ExitActivator((int)this.identType);
                packet.NavigateDialog(this.gain);
                packet.UncheckMethod(this.generate);
                packet.ExitActivator(this.ioRoute[0]);
                packet.ExitActivator(this.ioRoute[1]);
                context.RemoveResource(packet, false);
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not this object is enabled.
        /// </summary>
        public bool FormatForm
        {
            get
            {
                return this.inState;
            }

            set
            {
                // The field is set and the change message is sent inside one lock, so the order of
                // messages matches the order of the stored values.
                lock (this.filterInitialized)
                {
                    this.inState = value;
                    this.OpenToolbox(7904, this.inState);
                }
            }
        }

        /// <summary>
        /// Gets or sets the One or two channel stereo ident type.
        /// </summary>
        public StereoIdentType DisposeSolution
        {
            get
            {
                return this.identType;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.identType = value;
                    this.ClearStore(7908, (int)this.identType);
                }
            }
        }

        /// <summary>
        /// Gets or sets the gain, from -20dB to 20dB.
        /// </summary>
        public float IncreaseTeltanex
        {
            get
            {
                return this.gain;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.gain = value;
                    // The value is stored and sent as given; nothing here clamps it to the
                    // documented -20 to 20 dB range.
                    this.CheckCondition(7910, this.gain);
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether or not this object is generated.
        /// </summary>
        public bool ListSelection
        {
            get
            {
                return this.generate;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.generate = value;
                    this.OpenToolbox(7912, this.generate);
                }
            }
        }

        /// <summary>
        /// Set the I/O routing for each blacklight channel
        /// </summary>
        /// <param name="value">An array of values to be assigned.</param>
        public void PrintAspect(StubLayout[] value)
        {
            // value must hold at least two entries, or indexing throws before anything is sent;
            // extra entries are ignored.
            lock (this.filterInitialized)
            {
                this.ioRoute[0] = (int)value[0];
                this.ioRoute[1] = (int)value[1];
                // Both routes go out together in one message, so a change to one channel resends
                // the other as well.
                this.CopySymbol(7914, this.ioRoute);
            }
        }

        /// <summary>
        /// Enumerates the full internal state of this component and all components 
        /// that it encapsulates and conveys it to the supplied callback object.
        /// </summary>
        /// <param name="callback">The callback.</param>
        /// <returns>True, if successful.</returns>
        public override bool SortOptions(FormSite callback)
        {
            // Each report runs even after an earlier one fails, because &= still evaluates the
            // right side; the result is true only if every report succeeded.
            var ret = JoinLine(callback, 7903, "Stereo Ident Gen used", this.firstName);
            ret &= JoinLine(callback, 7905, "Stereo Ident Gen inState", this.inState);
            // Both inputs report under the same id 7907 and are told apart by the index arguments
            // 0 and 1.
            ret &= this.BuildFile(callback, 7907, "Stereo Ident Gen inputRoute[0] ", 0, 0, this.timerInstance[0]);
            ret &= this.BuildFile(callback, 7907, "Stereo Ident Gen inputRoute[1] ", 1, 1, this.timerInstance[1]);
            ret &= this.RebuildTemplate(callback, 7909, "Stereo Ident Gen identType", (int)this.identType);
            ret &= this.CopyCommand(callback, 7911, "Stereo Ident Gen gain", this.gain);
            ret &= JoinLine(callback, 7913, "Stereo Ident Gen generate", this.generate);

            return ret;
        }
        
        /// <summary>
        /// Suggested I/O routing for each blacklight channel
        /// </summary>
        public enum StubLayout
        {
            /// <summary>
            /// -1 is the "unrouted" value that the reset writes into ioRoute.
            /// </summary>
            nextPropStore = -1,
            syncObjectCache,
            activeManager,
        }
    }
}
