/*
 * Holds a stereo guitar chorus's settings and mirrors them in three ways. Setters store a value
 * and forward it under its write ID, HideNetwork puts every field into a versioned record, and
 * AddView reports all of them under read IDs. The base ResourceLoader gets GUITAR_CHORUS_ID and
 * MemoryCollection.lastOptions, and the two userDataInitialized slots serve as left and right
 * inputs. Scalars go through type-specific helpers, while the LFO FM delta and the three tap sets
 * are fixed-length double arrays that are sent and reported as float arrays. Every setter and the
 * snapshot share the categoryID lock.
 */
using System;

namespace AudioEngine
{
    public sealed class DialogInvoker : ResourceLoader, MenuItemAttribute
    {
        /// <summary>
        /// Write IDs are even and each has its read ID one above, such as 2108 and 2109 for the
        /// mix. _GUITAR_CHORUS_USED_ID and _GUITAR_CHORUS_INPUT_ID have no partner, and
        /// GUITAR_CHORUS_ID goes to the base constructor.
        /// </summary>
        private const int _GUITAR_CHORUS_VERSION = 2100;
        private const int _GUITAR_CHORUS_USED_ID = 2103;
        private const int _GUITAR_CHORUS_IN_STATE_ID = 2104;
        private const int _GUITAR_CHORUS_IN_STATE_READ_ID = 2105;
        private const int GUITAR_CHORUS_ID = 2106;
        private const int _GUITAR_CHORUS_INPUT_ID = 2107;
        private const int _GUITAR_CHORUS_MIX_ID = 2108;
        private const int _GUITAR_CHORUS_MIX_READ_ID = 2109;
        private const int _GUITAR_CHORUS_LFO_DELTA_ID = 2110;
        private const int _GUITAR_CHORUS_LFO_DELTA_READ_ID = 2111;
        private const int _GUITAR_CHORUS_LFO_FM_DELTA_ID = 2112;
        private const int _GUITAR_CHORUS_LFO_FM_DELTA_READ_ID = 2113;
        private const int _GUITAR_CHORUS_LFO_DEPTH_ID = 2114;
        private const int _GUITAR_CHORUS_LFO_DEPTH_READ_ID = 2115;
        private const int _GUITAR_CHORUS_TAPS_LOW_ID = 2116;
        private const int _GUITAR_CHORUS_TAPS_LOW_READ_ID = 2117;
        private const int _GUITAR_CHORUS_TAPS_MID_ID = 2118;
        private const int _GUITAR_CHORUS_TAPS_MID_READ_ID = 2119;
        private const int _GUITAR_CHORUS_TAPS_HIGH_ID = 2120;
        private const int _GUITAR_CHORUS_TAPS_HIGH_READ_ID = 2121;
        private const int _GUITAR_CHORUS_WIDTH_ID = 2122;
        private const int _GUITAR_CHORUS_WIDTH_READ_ID = 2123;
        private const int _GUITAR_CHORUS_BASS_GAIN_ID = 2124;
        private const int _GUITAR_CHORUS_BASS_GAIN_READ_ID = 2125;
        private const int _GUITAR_CHORUS_COEFF_HP_ID = 2126;
        private const int _GUITAR_CHORUS_COEFF_HP_READ_ID = 2127;

        private bool containerCollection;
        private double windowToken;
        private double managerHeader;
        /// <summary>
        /// pathList holds three LFO FM delta values, and fontToken, syncObjectPosition and
        /// pathInitialized hold five low, mid and high taps each. DisposeSymbol sizes them and the
        /// array setters accept only those lengths, which keeps the fixed indexes in HideNetwork in
        /// bounds.
        /// </summary>
        private double[] pathList;
        private double parentLock;
        private double[] fontToken;
        private double[] syncObjectPosition;
        private double[] pathInitialized;
        private double lockInitialized;
        private double valuesPosition;
        private double nodeInstance;

        #region Constructor

        /// <summary>
        /// Defaults are applied right after the base constructor, so a new instance already holds
        /// zeroed arrays of the lengths HideNetwork indexes.
        /// </summary>
        public DialogInvoker(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, GUITAR_CHORUS_ID, MemoryCollection.lastOptions)
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Resets both input slots to MemoryCollection.cancelInitialized, the state flag to false,
        /// every scalar to 0 and each array to new zeros of its required length.
        /// </summary>
        public override void DisposeSymbol()
        {
            userDataInitialized[0] = MemoryCollection.cancelInitialized;
            userDataInitialized[1] = MemoryCollection.cancelInitialized;
            containerCollection = false;
            windowToken = 0;
            managerHeader = 0;
            pathList = new double[3];
            parentLock = 0;
            fontToken = new double[5];
            syncObjectPosition = new double[5];
            pathInitialized = new double[5];
            lockInitialized = 0;
            valuesPosition = 0;
            nodeInstance = 0;
        }

        /// <summary>
        /// Writes the record under the lock, and the sequence is the layout. Values the setters
        /// send as float (LFO delta, high-pass coefficient and all array entries) are written as
        /// float through CheckMenuItem, while mix, depth, width and bass gain stay double through
        /// ExtractBuilder.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                ConfigQueue options = ConfigQueue.UnregisterEditor(_GUITAR_CHORUS_VERSION, 128);
                options.DisconnectDialog(SaveDialog);
                options.QuoteOptions(userDataID);
                options.QuoteOptions(containerCollection);
                options.DisconnectDialog(userDataInitialized[0]);
                options.DisconnectDialog(userDataInitialized[1]);
                options.ExtractBuilder(windowToken);
                options.CheckMenuItem((float)managerHeader);
                options.CheckMenuItem((float)pathList[0]);
                options.CheckMenuItem((float)pathList[1]);
                options.CheckMenuItem((float)pathList[2]);
                options.ExtractBuilder(parentLock);
                options.CheckMenuItem((float)fontToken[0]);
                options.CheckMenuItem((float)fontToken[1]);
                options.CheckMenuItem((float)fontToken[2]);
                options.CheckMenuItem((float)fontToken[3]);
                options.CheckMenuItem((float)fontToken[4]);
                options.CheckMenuItem((float)syncObjectPosition[0]);
                options.CheckMenuItem((float)syncObjectPosition[1]);
                options.CheckMenuItem((float)syncObjectPosition[2]);
                options.CheckMenuItem((float)syncObjectPosition[3]);
                options.CheckMenuItem((float)syncObjectPosition[4]);
                options.CheckMenuItem((float)pathInitialized[0]);
                options.CheckMenuItem((float)pathInitialized[1]);
                options.CheckMenuItem((float)pathInitialized[2]);
                options.CheckMenuItem((float)pathInitialized[3]);
                options.CheckMenuItem((float)pathInitialized[4]);
                options.ExtractBuilder(lockInitialized);
                options.ExtractBuilder(valuesPosition);
                options.CheckMenuItem((float)nodeInstance);
                urlList.DeleteToolbox(options, false);
            }
        }

        #endregion
        #region General Parameters

        /// <summary>
        /// Sends the input state flag under ID 2104; AddView reports it back under 2105.
        /// </summary>
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(_GUITAR_CHORUS_IN_STATE_ID, containerCollection);
                }
            }
        }

        public double GenerateOutline
        {
            set
            {
                lock (categoryID)
                {
                    windowToken = value;
                    BuildComponent(_GUITAR_CHORUS_MIX_ID, windowToken);
                }
            }
        }

        /// <summary>
        /// Stored as a double but forwarded as float via ReplaceRegistry; HideNetwork and AddView
        /// cast it the same way.
        /// </summary>
        public double RemoveAssistant
        {
            set
            {
                lock (categoryID)
                {
                    managerHeader = value;
                    ReplaceRegistry(_GUITAR_CHORUS_LFO_DELTA_ID, (float)managerHeader);
                }
            }
        }

        public double ReduceDatabase
        {
            set
            {
                lock (categoryID)
                {
                    parentLock = value;
                    BuildComponent(_GUITAR_CHORUS_LFO_DEPTH_ID, parentLock);
                }
            }
        }

        public double SavePackage
        {
            set
            {
                lock (categoryID)
                {
                    lockInitialized = value;
                    BuildComponent(_GUITAR_CHORUS_WIDTH_ID, lockInitialized);
                }
            }
        }

        public double AddXmlFile
        {
            set
            {
                lock (categoryID)
                {
                    valuesPosition = value;
                    BuildComponent(_GUITAR_CHORUS_BASS_GAIN_ID, valuesPosition);
                }
            }
        }

        /// <summary>
        /// Like RemoveAssistant: the high-pass coefficient is kept as double and sent as float.
        /// </summary>
        public double AllocateGroup
        {
            set
            {
                lock (categoryID)
                {
                    nodeInstance = value;
                    ReplaceRegistry(_GUITAR_CHORUS_COEFF_HP_ID, (float)nodeInstance);
                }
            }
        }

        /// <summary>
        /// Accepts exactly three values; any other length only prints an error and keeps the old
        /// array, and a null array throws at the Length check. The caller's array itself is kept,
        /// while ConvertAll sends a new float copy, so later changes the caller makes to that array
        /// alter the stored state but not what was sent.
        /// </summary>
        public void DisconnectPackage(double[] urlList)
        {
            lock (categoryID)
            {
                if (urlList.Length == 3)
                {
                    pathList = urlList;
                    DisconnectQueue(_GUITAR_CHORUS_LFO_FM_DELTA_ID, Array.ConvertAll(pathList, value => (float)value));
                }
                else
                    Console.WriteLine("ChorusGuitarProcess.SetLfoFMDelta(): ERROR: Invalid array size");
            }
        }

        /// <summary>
        /// Same rule as DisconnectPackage with five entries, for the low taps; a four-element
        /// array, for example, is rejected and the previous low taps stay in HideNetwork and
        /// AddView.
        /// </summary>
        public void CloseBookmark(double[] urlList)
        {
            lock (categoryID)
            {
                if (urlList.Length == 5)
                {
                    fontToken = urlList;
                    DisconnectQueue(_GUITAR_CHORUS_TAPS_LOW_ID, Array.ConvertAll(fontToken, value => (float)value));
                }
                else
                    Console.WriteLine("ChorusGuitarProcess.SetTapsLow(): ERROR: Invalid array size");
            }
        }

        /// <summary>
        /// Five-entry check as in CloseBookmark, for the mid taps.
        /// </summary>
        public void InsertCondition(double[] urlList)
        {
            lock (categoryID)
            {
                if (urlList.Length == 5)
                {
                    syncObjectPosition = urlList;
                    DisconnectQueue(_GUITAR_CHORUS_TAPS_MID_ID, Array.ConvertAll(syncObjectPosition, value => (float)value));
                }
                else
                    Console.WriteLine("ChorusGuitarProcess.SetTapsMid(): ERROR: Invalid array size");
            }
        }

        /// <summary>
        /// Five-entry check as in CloseBookmark, for the high taps.
        /// </summary>
        public void NavigateReference(double[] urlList)
        {
            lock (categoryID)
            {
                if (urlList.Length == 5)
                {
                    pathInitialized = urlList;
                    DisconnectQueue(_GUITAR_CHORUS_TAPS_HIGH_ID, Array.ConvertAll(pathInitialized, value => (float)value));
                }
                else
                    Console.WriteLine("ChorusGuitarProcess.SetTapsHigh(): ERROR: Invalid array size");
            }
        }

        #endregion
        #region Synchronizer

        /// <summary>
        /// Reports inputs, flags and settings in order and stops at the first failure, because each
        /// step is joined with &amp;&amp;. If the right input connection returns false, none of the
        /// twelve later reports run. Both inputs use _GUITAR_CHORUS_INPUT_ID and differ only by the
        /// index pair: 0,0 for left and 1,1 for right.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            bool result = CopyConnection(urlList, _GUITAR_CHORUS_INPUT_ID, "guitar chorus inputL", 0, 0, userDataInitialized[0]);
            result = result && CopyConnection(urlList, _GUITAR_CHORUS_INPUT_ID, "guitar chorus inputR", 1, 1, userDataInitialized[1]);
            result = result && DisableAddin(urlList, _GUITAR_CHORUS_USED_ID, "guitar chorus used", userDataID);
            result = result && DisableAddin(urlList, _GUITAR_CHORUS_IN_STATE_READ_ID, "guitar chorus inState", containerCollection);
            result = result && AddAssistant(urlList, _GUITAR_CHORUS_MIX_READ_ID, "guitar chorus mix", windowToken);
            result = result && QuoteStub(urlList, _GUITAR_CHORUS_LFO_DELTA_READ_ID, "guitar chorus lfoDelta", (float)managerHeader);
            result = result && AddAssistant(urlList, _GUITAR_CHORUS_LFO_DEPTH_READ_ID, "guitar chorus lfoDepth", parentLock);
            result = result && AddAssistant(urlList, _GUITAR_CHORUS_WIDTH_READ_ID, "guitar chorus width", lockInitialized);
            result = result && AddAssistant(urlList, _GUITAR_CHORUS_BASS_GAIN_READ_ID, "guitar chorus bassGain", valuesPosition);
            result = result && QuoteStub(urlList, _GUITAR_CHORUS_COEFF_HP_READ_ID, "guitar chorus coeffHP", (float)nodeInstance);
            result = result && AttachStore(urlList, _GUITAR_CHORUS_LFO_FM_DELTA_READ_ID, "guitar chorus LFOFMDelta", Array.ConvertAll(pathList, value => (float)value));
            result = result && AttachStore(urlList, _GUITAR_CHORUS_TAPS_LOW_READ_ID, "guitar chorus tapsLow", Array.ConvertAll(fontToken, value => (float)value));
            result = result && AttachStore(urlList, _GUITAR_CHORUS_TAPS_MID_READ_ID, "guitar chorus tapsMid", Array.ConvertAll(syncObjectPosition, value => (float)value));
            return result && AttachStore(urlList, _GUITAR_CHORUS_TAPS_HIGH_READ_ID, "guitar chorus tapsHigh", Array.ConvertAll(pathInitialized, value => (float)value));
        }

        #endregion
    }
}
