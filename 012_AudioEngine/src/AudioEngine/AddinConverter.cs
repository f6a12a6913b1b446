/*
    Up-Mixer addin
 */

namespace AudioEngine
{
    /// <summary>
    /// Holds the settings of one six-channel up-mixer instance: an on/off flag, a route and a
    /// connection for each channel, and five float parameters (bias, divergence, centre, surround
    /// and LFE gain). Each setter stores its value under a lock on categoryID and then sends it
    /// with its own number (8004 to 8018). HideNetwork packs the whole state into one message.
    /// AddView reports each value with the odd number just above its setter's, plus 8003 for
    /// userDataID. The constructor calls DisposeSymbol, so a new instance starts from the reset
    /// state.
    /// </summary>
    public class AddinConverter : PathLayout, MenuItemAttribute
    {
        /// <summary>
        /// Cast to int and stored in commandConnections by DeployPackage; -1 matches the value
        /// DisposeSymbol writes to reset each connection.
        /// </summary>
        public enum EditorQueue
        {
            urlList = -1,
            cancelInitialized = 0,
            parentVersion = 1,
            childUrl = 2,
            userDataID = 3,
            categoryID = 4,
            keywordsCount = 5
        }
        
        /// <summary>
        /// Channel count: it bounds every channel loop and is returned by AllocateActivator and
        /// CopyVector. The two arrays below are sized 6 separately, so they must change with it.
        /// </summary>
        public const int lastVariable = 6;

        public AddinConverter(BuilderOptions options, int index) : base(options, index)
        {
            DisposeSymbol();
        }
        
        public override int AllocateActivator => lastVariable;

        public override int CopyVector => lastVariable;

        /// <summary>
        /// Sealed because the constructor calls it. Field initializers have already created both
        /// arrays by then, and sealing stops a subclass override from running before the subclass
        /// constructor.
        /// </summary>
        public sealed override void DisposeSymbol()
        {
            inState = false;
            for (int channel = 0; channel < lastVariable; ++channel)
            {
                inputRoutes[channel] = (int) MemoryCollection.cancelInitialized;
                commandConnections[channel] = -1;
            }
            bias = 0;
            divergence = 0;
            centreGain = 0;
            surroundGain = 0;
            lfeGain = 0;
        }

        public override void HideNetwork(BuilderOptions options)
        {
            lock (categoryID)
            {
                ConfigQueue message = ConfigQueue.UnregisterEditor(8000, 128);

                // The write sequence is the message layout: SaveDialog, userDataID, inState, six
                // routes, the five gains in declaration order, then six connections. Reordering or
                // adding a write changes what is sent.
                message.RebuildImage((uint) SaveDialog);
                message.QuoteOptions(userDataID);
                message.QuoteOptions(inState);
                for (int channel = 0; channel < lastVariable; ++channel)
                {
                    message.RebuildImage((uint) inputRoutes[channel]);
                }
                message.CheckMenuItem(bias);
                message.CheckMenuItem(divergence);
                message.CheckMenuItem(centreGain);
                message.CheckMenuItem(surroundGain);
                message.CheckMenuItem(lfeGain);
                for (int channel = 0; channel < lastVariable; ++channel)
                {
                    message.DisconnectDialog(commandConnections[channel]);
                }

                options.DeleteToolbox(message, false);
            }
        }

        /// <summary>
        /// Channel must be 0 to 5; any other value throws IndexOutOfRangeException before anything
        /// is sent.
        /// </summary>
        public override void InsertToolbar(int channel, int route)
        {
            lock (categoryID)
            {
                inputRoutes[channel] = route;
                DeployProcess(8006, channel, inputRoutes[channel]);
            }
        }

        public override int ReplaceActivity(int channel)
        {
            lock (categoryID)
            {
                return inputRoutes[channel];
            }
        }

        public override int SplitContext(int channel)
        {
            // Places each instance's channels in a block of six after managerAvailable. With
            // SaveDialog 2 and channel 3 the result is managerAvailable + 12 + 3, so blocks for
            // different SaveDialog values do not overlap for channels 0 to 5.
            return (int) MemoryCollection.managerAvailable + lastVariable * SaveDialog + channel;
        }

        public bool FindToolbar
        {
            get
            {
                return inState;
            }
            set
            {
                lock (categoryID)
                {
                    inState = value;
                    DisposeToolbar(8004, inState);
                }
            }
        }

        public float BatchBuildProcess
        {
            get
            {
                return bias;
            }
            set
            {
                lock (categoryID)
                {
                    bias = value;
                    ReplaceRegistry(8008, bias);
                }
            }
        }
        
        public float DisconnectActivator
        {
            get
            {
                return divergence;
            }
            set
            {
                lock (categoryID)
                {
                    divergence = value;
                    ReplaceRegistry(8010, divergence);
                }
            }
        }

        public float FindCondition
        {
            get
            {
                return centreGain;
            }
            set
            {
                lock (categoryID)
                {
                    centreGain = value;    
                    ReplaceRegistry(8012, centreGain);
                }
            }
        }

        public float SortToolbar
        {
            get
            {
                return surroundGain;
            }
            set
            {
                lock (categoryID)
                {
                    surroundGain = value;    
                    ReplaceRegistry(8014, surroundGain);
                }
            }
        }

        public float SplitView
        {
            get
            {
                return lfeGain;
            }
            set
            {
                lock (categoryID)
                {
                    lfeGain = value;
                    ReplaceRegistry(8016, lfeGain);
                }
            }
        }

        /// <summary>
        /// Needs at least six entries. Entry i becomes the connection for channel i, later entries
        /// are ignored, and all six are sent together with 8018 after the copy.
        /// </summary>
        public void DeployPackage(EditorQueue[] connections)
        {
            lock (categoryID)
            {
                for (int channel = 0; channel < lastVariable; ++channel)
                {
                    commandConnections[channel] = (int) connections[channel];
                }
                
                NavigateProject(8018, commandConnections);
            }
        }

        public override bool AddView(EditorConverter converter)
        {
            // Because & does not short-circuit, every one of the thirteen calls runs even after
            // one returns false. The result is true only if all of them return true.
            bool result;
            result  = DisableAddin(converter, 8003, "Up-Mixer used", userDataID);
            result &= DisableAddin(converter, 8005, "Up-Mixer inState", inState);
            for (int channel = 0; channel < lastVariable; ++channel)
            {
                result &= CopyConnection(converter, 8007, "Up-Mixer inputRoute " + channel, channel, channel, inputRoutes[channel]);
            }
            result &= QuoteStub(converter, 8009, "Up-Mixer bias", bias);
            result &= QuoteStub(converter, 8011, "Up-Mixer divergence", divergence);
            result &= QuoteStub(converter, 8013, "Up-Mixer centreGain", centreGain);
            result &= QuoteStub(converter, 8015, "Up-Mixer surroundGain", surroundGain);
            result &= QuoteStub(converter, 8017, "Up-Mixer lfeGain", lfeGain);
            return result;
        }
        
        private bool inState;
        private float bias;
        private float divergence;
        private float centreGain;
        private float surroundGain;
        private float lfeGain;

        /// <summary>
        /// Indexed by channel 0 to 5; DisposeSymbol resets connections to -1 and routes to
        /// MemoryCollection.cancelInitialized.
        /// </summary>
        private readonly int[] commandConnections = new int[6];
        private readonly int[] inputRoutes = new int[6];
    }
}
