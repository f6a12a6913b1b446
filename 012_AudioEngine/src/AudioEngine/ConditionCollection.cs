namespace AudioEngine
{
    using PRIRORA.AssignerLib;
    using PRIRORA.Blacklight;
    using PRIRORA.IoLib;
    using PRIRORA.IoLib.Memory;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Computes and provides per-channel alphas for up-mixing a stereo-pair
    /// to a 5.1 stereo program.
    /// </summary>
    public class ConditionCollection : MemoryEventArgs, DirectoryContext
    {
        /// <summary>
        /// Audio Channels per Blacklight
        /// </summary>
        public const int lineDisposed = 6;

        /// <summary>
        /// Whether or not the up-mixer is switched in
        /// </summary>
        private bool inState;

        /// <summary>
        /// I/O routing for each blacklight channel
        /// </summary>
        private readonly int[] ioRoute = new int[lineDisposed];

        /// <summary>
        /// Identifier for blacklight persistence
        /// </summary>
        private readonly int[] inputRoute = new int[lineDisposed];

        /// <summary>
        /// Bias signal
        /// </summary>
        private float bias;

        /// <summary>
        /// Front-rear divergence control
        /// </summary>
        private float divergence;

        /// <summary>
        /// Centre channel gain
        /// </summary>
        private float centreGain;

        /// <summary>
        /// Surround channel gain
        /// </summary>
        private float surroundGain;

        /// <summary>
        /// Low frequency effects channel gain
        /// </summary>
        private float lfeGain;

        /// <summary>
        /// Initializes a new instance of the <see cref="ConditionCollection" /> class.
        /// </summary>
        /// <param name="context">The context.</param>
        /// <param name="nextIndex">The next index.</param>
        public ConditionCollection(ComponentSerializer context, int nextIndex)
            : base(context, nextIndex)
        {
            // Runs the shared reset so a new up-mixer starts switched out, with no routes and all
            // controls at zero.
            this.CheckProject();
        }

        /// <summary>
        /// Gets number of audio channels per blacklight
        /// </summary>
        public override int RemoveCondition
        {
            get { return lineDisposed; }
        }

        /// <summary>
        /// Gets audio functions per blacklight
        /// </summary>
        public override int CheckFunction
        {
            get { return lineDisposed; }
        }

        /// <summary>
        /// Resets the state to its defaults.
        /// </summary>
        public override sealed void CheckProject()
        {
            this.inState = false;

            // Every channel gets the default input source and the -1 "no route" marker; the loop
            // bound keeps both arrays fully covered.
            for (var channel = 0; channel < lineDisposed; ++channel)
            {
                this.inputRoute[channel] = ResourceQueue.syncObjectCache;
                this.ioRoute[channel] = -1;
            }

            // All controls start at zero; the code does not say whether zero means unity gain or
            // silence.
            this.bias = 0;
            this.divergence = 0;
            this.centreGain = 0;
            this.surroundGain = 0;
            this.lfeGain = 0;
        }

        /// <summary>
        /// Begins an export of all items generated at this time.
        /// </summary>
        /// <param name="context">The context.</param>
        public override void AttachAddin(ComponentSerializer context)
        {
            // The export holds the lock for its whole run, so setters cannot change a field
            // halfway through building the packet.
            lock (this.filterInitialized)
            {
                // The layout is id, used flag, switch-in flag, six input routes, five floats, then
                // six I/O routes; a reader of message 8000 depends on this order.
                var packet = ImageHelper.PrintStub(8000, 128);
                packet.InsertSymbol((uint)this.ExitDatabase);
                packet.UncheckMethod(this.firstName);
                packet.UncheckMethod(this.inState);

                // Input routes go out as uint and I/O routes as int, so the -1 "no route" marker
                // is only written on the signed side.
                for (var channel = 0; channel < lineDisposed; ++channel)
                {
                    packet.InsertSymbol((uint)this.inputRoute[channel]);
                }

                packet.NavigateDialog(this.bias);
                packet.NavigateDialog(this.divergence);
                packet.NavigateDialog(this.centreGain);
                packet.NavigateDialog(this.surroundGain);
                packet.NavigateDialog(this.lfeGain);

                for (var channel = 0; channel < lineDisposed; ++channel)
                {
                    packet.ExitActivator(this.ioRoute[channel]);
                }
                context.RemoveResource(packet, false);
            }
        }

        /// <summary>
        /// Sets the identifier.
        /// </summary>
        /// <param name="audioChannel">The audio channel to set the identifier for.</param>
        /// <param name="nextIndex">The next index.</param>
        public override void SelectEditor(int audioChannel, int nextIndex)
        {
            // audioChannel must be between 0 and 5, or the array index throws inside the lock and
            // no message is sent.
            lock (this.filterInitialized)
            {
                this.inputRoute[audioChannel] = nextIndex;
                this.PublishComponent(8006, audioChannel, this.inputRoute[audioChannel]);
            }
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <param name="audioChannel">The audio channel.</param>
        /// <returns>The current identifier.</returns>
        public override int DisconnectPath(int audioChannel)
        {
            int nextIndex;
            // The read is locked so it sees a value written under the same lock by SelectEditor.
            lock (this.filterInitialized)
            {
                nextIndex = this.inputRoute[audioChannel];
            }

            return nextIndex;
        }

        /// <summary>
        /// Registers to this component method identifier        
        /// </summary>
        /// <param name="mapIndex">
        /// Indicates the AudioChannel to register to.
        /// </param>
        /// <returns>
        /// The component method identifier.
        /// </returns>
        public override int RemoveProcess(int mapIndex)
        {
            // Each instance gets its own block of six identifiers from a shared base; with base B
            // and ExitDatabase 2, channel 3 maps to B + 6*2 + 3 = B + 15.
            return ResourceQueue.userDataInitialized +
                lineDisposed * this.ExitDatabase
                + mapIndex;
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
                lock (this.filterInitialized)
                {
                    this.inState = value;
                    this.OpenToolbox(8004, this.inState);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Bias signal.
        /// </summary>
        public float ExitBitmap
        {
            get
            {
                return this.bias;
            }

            set
            {
                // The stored value and message 8008 are updated together under the lock; no range
                // check is applied.
                lock (this.filterInitialized)
                {
                    this.bias = value;
                    this.CheckCondition(8008, this.bias);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Front-rear divergence control.
        /// </summary>
        public float GenerateToolbar
        {
            get
            {
                return this.divergence;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.divergence = value;
                    this.CheckCondition(8010, this.divergence);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Centre channel gain.
        /// </summary>
        public float DeleteBuilder
        {
            get
            {
                return this.centreGain;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.centreGain = value;
                    this.CheckCondition(8012, this.centreGain);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Surround channel gain.
        /// </summary>
        public float UncheckPage
        {
            get
            {
                return this.surroundGain;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.surroundGain = value;
                    this.CheckCondition(8014, this.surroundGain);
                }
            }
        }

        /// <summary>
        /// Gets or sets the Low frequency effects channel gain.
        /// </summary>
        public float JoinControl
        {
            get
            {
                return this.lfeGain;
            }

            set
            {
                lock (this.filterInitialized)
                {
                    this.lfeGain = value;
                    this.CheckCondition(8016, this.lfeGain);
                }
            }
        }

        /// <summary>
        /// Set the I/O routing for each blacklight channel
        /// </summary>
        /// <param name="value">An array of values to be assigned.</param>
        public void PrintAspect(ViewList[] value)
        {
            // value must hold at least six entries, or the loop throws before message 8018 is sent
            // and the earlier channels are left already changed.
            lock (this.filterInitialized)
            {
                for (var channel = 0; channel < lineDisposed; ++channel)
                {
                    this.ioRoute[channel] = (int)value[channel];
                }
                // All six routes are sent in one message after the loop, so the engine never sees
                // a partly updated set.
                this.CopySymbol(8018, this.ioRoute);
            }
        }
        /// <summary>
        /// Reports the full up-mixer state; every report runs, and the result is true only if all
        /// of them succeed.
        /// </summary>
        public override bool SortOptions(FormSite callback)
        {
            var ret = JoinLine(callback, 8003, "Up-Mixer used", this.firstName);
            ret &= JoinLine(callback, 8005, "Up-Mixer inState", this.inState);
            
            for (var channel = 0; channel < lineDisposed; ++channel)
            {
                // All six inputs share id 8007 and are told apart by the channel index passed
                // twice.
                ret &= this.BuildFile(callback, 8007, "Up-Mixer inputRoute " + channel, channel, channel, this.inputRoute[channel]);
            }

            ret &= this.CopyCommand(callback, 8009, "Up-Mixer bias", this.bias);
            ret &= this.CopyCommand(callback, 8011, "Up-Mixer divergence", this.divergence);
            ret &= this.CopyCommand(callback, 8013, "Up-Mixer centreGain", this.centreGain);
            ret &= this.CopyCommand(callback, 8015, "Up-Mixer surroundGain", this.surroundGain);
            ret &= this.CopyCommand(callback, 8017, "Up-Mixer lfeGain", this.lfeGain);
            return ret;
        }
        
        /// <summary>
        /// Suggested I/O routing for each blacklight channel
        /// </summary>
        public enum ViewList
        {
            /// <summary>
            /// Channel route values run from -1 ("no route") up to 5, one per 5.1 channel.
            /// </summary>
            nextPropStore = -1,
            syncObjectCache,
            activeManager,
            wrapperDisposed,
            firstName,
            filterInitialized,
            timerInstance,
        }
    }
}
