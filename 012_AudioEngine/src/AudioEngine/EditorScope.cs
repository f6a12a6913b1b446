namespace AudioEngine
{
    using PRIRORA.AssignerLib;
    using PRIRORA.IODeviceLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// This class is reponsible for processing user data, and providing that data to the DSP.
    /// </summary>
    public class EditorScope : PathLayout, MenuItemAttribute, NetworkTable
    {
        #region const
        /// <summary>
        /// The initial sample rate value.
        /// </summary>
        public const double colorDisposed = 99999;
        #endregion const

        #region fields
        #region non-const, non-readonly
        /// <summary>
        /// Transient shaper input route.
        /// </summary>
        private int inputRoute;

        /// <summary>
        /// Transient shaper in state.
        /// </summary>
        private bool inState;

        /// <summary>
        /// Transient shaper sample rate.
        /// </summary>
        private double sampleRate;

        /// <summary>
        /// Transient shaper gain.
        /// </summary>
        private float gain;

        /// <summary>
        /// Transient shaper amount.
        /// </summary>
        private float amount;

        /// <summary>
        /// Transient shaper speed.
        /// </summary>
        private float speed;

        /// <summary>
        /// Output gain.
        /// </summary>
        private float outputGain;

        /// <summary>
        /// Transient shaper invert.
        /// </summary>
        private bool invert;
        #endregion non-const, non-readonly
        #endregion fields

        #region ctor
        /// <summary>
        /// Initialises a new instance of the EditorScope class.
        /// </summary>
        /// <param name="parent">Parent wrapper.</param>
        /// <param name="location">Location in network to which to send processing control parameters to DSP.</param>
        public EditorScope(BuilderOptions parent, int location)
            : base(parent, location)
        {
            // The constructor resets to the same defaults as a re-initialise, so a new instance
            // and a reset one send the same values.
            DisposeSymbol();
        }
        #endregion ctor

        #region methods
        /// <summary>
        /// Initialises this instance.
        /// </summary>
        public override void DisposeSymbol()
        {
            inputRoute = MemoryCollection.cancelInitialized;
            inState = false;
            // The sample rate starts at the colorDisposed sentinel, not at a real rate, until the
            // interface setter runs.
            sampleRate = colorDisposed;
            gain = 0;
            amount = 0;
            speed = 0;
            invert = false;
            // Output gain starts at 1 while the other gains start at 0.
            outputGain = 1;
        }

        /// <summary>
        /// Writes the processing control parameters of this instance to the DSP.
        /// </summary>
        /// <param name="dsp">DSP communication.</param>
        public override void HideNetwork(BuilderOptions dsp)
        {
            // processing parameters
            lock (categoryID)
            {
                // The field order below is the message layout for command 3400. Adding, removing
                // or reordering a write shifts every field after it.
                ConfigQueue writer = ConfigQueue.UnregisterEditor(3400, 128);
                writer.DisconnectDialog(SaveDialog);
                writer.QuoteOptions(userDataID);
                writer.QuoteOptions(inState);

                writer.DisconnectDialog(inputRoute);

                // The sample rate is stored as a double but sent as a 4-byte float, so precision
                // beyond float is dropped.
                writer.CheckMenuItem((float)sampleRate);
                writer.CheckMenuItem(gain);
                writer.CheckMenuItem(amount);
                writer.CheckMenuItem(speed);
                writer.QuoteOptions(invert);
                writer.CheckMenuItem(outputGain);

                dsp.DeleteToolbox(writer);
            }
        }
        #endregion methods

        #region Properties
        /// <summary>
        /// Gets the Btst view id.
        /// </summary>
        public override int AllocateActivator
        {
            get { return 1; }
        }

        /// <summary>
        /// Gets the Btst view id.
        /// </summary>
        public override int CopyVector
        {
            get { return 2; }
        }

        /// <summary>
        /// Sets the transient shaper input route.
        /// </summary>
        public override void InsertToolbar(int index, int route)
        {
            lock (categoryID)
            {
                inputRoute = route;
                // Only the cached route is stored. The index argument is ignored.
                OrderDisk(3406, inputRoute);
            }
        }

        /// <summary>
        /// Returns the transient shaper input route.
        /// </summary>
        /// <param name="index">List index.</param>
        /// <returns>
        /// Input route.
        /// </returns>
        public override int ReplaceActivity(int index)
        {
            int route;
            lock (categoryID)
            {
                // The read is taken under the lock so it is never interleaved with a write in
                // InsertToolbar.
                route = inputRoute;
            }

            return route;
        }

        /// <summary>
        /// Returns the value for a specified list index, offset by this instance's location.
        /// </summary>
        /// <param name="index">List index.</param>
        /// <returns>
        /// Offset value.
        /// </returns>
        public override int SplitContext(int index)
        {
            // Index 0 picks one base and any other index picks the second base. The result is then
            // offset by this instance's location.
            int resolution = index == 0 ? MemoryCollection.queryCollection : MemoryCollection.previousId;

            return resolution + SaveDialog;
        }

        /// <summary>
        /// Sets the transient shaper in state.
        /// </summary>
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    inState = value;
                    // Each setter updates the cache and then sends its own parameter number.
                    // HideNetwork later sends the same cached values in bulk.
                    DisposeToolbar(3404, inState);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper sample rate.
        /// </summary>
        double NetworkTable.QuoteConnection
        {
            set
            {
                lock (categoryID)
                {
                    sampleRate = value;
                    // As in HideNetwork, the value is narrowed to float for sending.
                    ReplaceRegistry(3416, (float)sampleRate);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper gain.
        /// </summary>
        public float UpdateNode
        {
            set
            {
                lock (categoryID)
                {
                    gain = value;
                    ReplaceRegistry(3408, gain);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper amount.
        /// </summary>
        public float QuoteContext
        {
            set
            {
                lock (categoryID)
                {
                    amount = value;
                    ReplaceRegistry(3410, amount);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper speed.
        /// </summary>
        public float DeleteDrive
        {
            set
            {
                lock (categoryID)
                {
                    speed = value;
                    ReplaceRegistry(3412, speed);
                }
            }
        }

        /// <summary>
        /// Sets the transient shaper invert.
        /// </summary>
        public bool ExtractToolbox
        {
            set
            {
                lock (categoryID)
                {
                    invert = value;
                    DisposeToolbar(3414, invert);
                }
            }
        }

        /// <summary>
        /// Sets the output gain.
        /// </summary>
        public float UnregisterQueue
        {
            set
            {
                lock (categoryID)
                {
                    outputGain = value;
                    ReplaceRegistry(3418, outputGain);
                }
            }
        }

        /// <summary>
        /// Creates network node messages representing the settings of this plug-in.
        /// </summary>
        /// <param name="dsp">Audio device to receive plug-in settings in message.</param>
        /// <returns>
        /// True if all network node messages are created and stored successfully, otherwise false.
        /// </returns>
        public override bool AddView(EditorConverter dsp)
        {
            bool result = true;

            // && stops at the first failure, so no message is created for any setting after a
            // failed one. The IDs are one above the matching setter IDs.
            result = result && DisableAddin(dsp, 3403, "Transient Shaper used", userDataID);
            result = result && CopyFunction(dsp, 3407, "Transient Shaper input route", inputRoute);
            result = result && DisableAddin(dsp, 3405, "Transient Shaper inState", inState);
            result = result && QuoteStub(dsp, 3417, "Transient Shaper sample rate", (float)sampleRate);
            result = result && QuoteStub(dsp, 3409, "Transient Shaper gain", gain);
            result = result && QuoteStub(dsp, 3411, "Transient Shaper amount", amount);
            result = result && QuoteStub(dsp, 3413, "Transient Shaper speed", speed);
            result = result && DisableAddin(dsp, 3415, "Transient Shaper invert", invert);
            result = result && QuoteStub(dsp, 3419, "Transient Shaper output gain", outputGain);
            return result;
        }
        #endregion Properties
    }
}
