/*
 * Holds a stereo band-split chorus's settings, with the LFO delta and depth kept per band in
 * three-slot arrays. Setters store and forward values under write IDs, HideNetwork puts all fields
 * into a versioned record, and AddView reports them under read IDs with one entry per band. The
 * base gets BANDSPLIT_CHORUS_ID and MemoryCollection.nextWrapper, and setters and snapshot share
 * the categoryID lock.
 */
using System;

namespace AudioEngine
{
    public sealed class MenuItemSite : ResourceLoader, MenuItemAttribute
    {
        /// <summary>
        /// Even write IDs pair with the odd read ID above them, such as 2310 and 2311 for the LFO
        /// delta; the used and input IDs have no partner.
        /// </summary>
        private const int _BANDSPLIT_CHORUS_VERSION = 2300;
        private const int _BANDSPLIT_CHORUS_USED_ID = 2303;
        private const int _BANDSPLIT_CHORUS_IN_STATE_ID = 2304;
        private const int _BANDSPLIT_CHORUS_IN_STATE_READ_ID = 2305;
        private const int BANDSPLIT_CHORUS_ID = 2306;
        private const int _BANDSPLIT_CHORUS_INPUT_ID = 2307;
        private const int _BANDSPLIT_CHORUS_MIX_ID = 2308;
        private const int _BANDSPLIT_CHORUS_MIX_READ_ID = 2309;
        private const int _BANDSPLIT_CHORUS_LFO_DELTA_ID = 2310;
        private const int _BANDSPLIT_CHORUS_LFO_DELTA_READ_ID = 2311;
        private const int _BANDSPLIT_CHORUS_LFO_DEPTH_ID = 2312;
        private const int _BANDSPLIT_CHORUS_LFO_DEPTH_READ_ID = 2313;
        private const int _BANDSPLIT_CHORUS_BAND_MIX_ID = 2314;
        private const int _BANDSPLIT_CHORUS_BAND_MIX_READ_ID = 2315;

        private bool containerCollection;
        private double windowToken;
        /// <summary>
        /// managerHeader holds the three LFO deltas, sent and recorded as float, and parentLock
        /// holds the three LFO depths, kept as double. Only DisposeSymbol assigns these arrays,
        /// always at length three, so the setters' index checks keep HideNetwork and AddView in
        /// bounds.
        /// </summary>
        private double[] managerHeader;
        private double[] parentLock;
        private double generatorDisposed;

        #region Constructor

        public MenuItemSite(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, BANDSPLIT_CHORUS_ID, MemoryCollection.nextWrapper)
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Resets both input slots to MemoryCollection.cancelInitialized, the state flag to off,
        /// and mix, band mix and every band value to 0.
        /// </summary>
        public override void DisposeSymbol()
        {
            userDataInitialized[0] = MemoryCollection.cancelInitialized;
            userDataInitialized[1] = MemoryCollection.cancelInitialized;
            containerCollection = false;
            windowToken = 0;
            managerHeader = new double[3];
            parentLock = new double[3];
            generatorDisposed = 0;
        }

        /// <summary>
        /// The write order is the record's layout: header, inputs, wet mix, three float deltas,
        /// three double depths, then the band mix.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                ConfigQueue options = ConfigQueue.UnregisterEditor(_BANDSPLIT_CHORUS_VERSION, 128);
                options.DisconnectDialog(SaveDialog);
                options.QuoteOptions(userDataID);
                options.QuoteOptions(containerCollection);
                options.DisconnectDialog(userDataInitialized[0]);
                options.DisconnectDialog(userDataInitialized[1]);
                options.ExtractBuilder(windowToken);
                options.CheckMenuItem((float)managerHeader[0]);
                options.CheckMenuItem((float)managerHeader[1]);
                options.CheckMenuItem((float)managerHeader[2]);
                options.ExtractBuilder(parentLock[0]);
                options.ExtractBuilder(parentLock[1]);
                options.ExtractBuilder(parentLock[2]);
                options.ExtractBuilder(generatorDisposed);
                urlList.DeleteToolbox(options, false);
            }
        }

        #endregion
        #region Parameters

        /// <summary>
        /// Sends the input state flag under ID 2304; AddView reports it back under 2305.
        /// </summary>
        public bool FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    containerCollection = value;
                    DisposeToolbar(_BANDSPLIT_CHORUS_IN_STATE_ID, containerCollection);
                }
            }
        }

        // wetMix
        public double GenerateOutline
        {
            set
            {
                lock (categoryID)
                {
                    windowToken = value;
                    BuildComponent(_BANDSPLIT_CHORUS_MIX_ID, windowToken);
                }
            }
        }

        /// <summary>
        /// Band mix is stored and forwarded as double under _BANDSPLIT_CHORUS_BAND_MIX_ID and
        /// reported with AddAssistant.
        /// </summary>
        public double AttachFunction
        {
            set
            {
                lock (categoryID)
                {
                    generatorDisposed = value;
                    BuildComponent(_BANDSPLIT_CHORUS_BAND_MIX_ID, generatorDisposed);
                }
            }
        }

        /// <summary>
        /// Sets one band's LFO delta. Only indexes 0, 1 and 2 are accepted; any other, such as 3 or
        /// -1, just prints an error and changes nothing. The band index goes with the float value
        /// to UncheckDrive.
        /// </summary>
        public void SelectStream(int urlList, double cancelInitialized)
        {
            lock (categoryID)
            {
                if (urlList < 0 || urlList >= 3)
                    Console.WriteLine("ChorusBandSplitProcess.SetLfoDelta(): ERROR: Invalid index");
                else
                {
                    managerHeader[urlList] = cancelInitialized;
                    UncheckDrive(_BANDSPLIT_CHORUS_LFO_DELTA_ID, urlList, (float)managerHeader[urlList]);
                }
            }
        }

        /// <summary>
        /// Same index rule as SelectStream, for the LFO depth, which is sent as double through
        /// UncheckForm.
        /// </summary>
        public void AllocateVector(int urlList, double cancelInitialized)
        {
            lock (categoryID)
            {
                if (urlList < 0 || urlList >= 3)
                    Console.WriteLine("ChorusBandSplitProcess.SetLfoDepth(): ERROR: Invalid index");
                else
                {
                    parentLock[urlList] = cancelInitialized;
                    UncheckForm(_BANDSPLIT_CHORUS_LFO_DEPTH_ID, urlList, parentLock[urlList]);
                }
            }
        }

        #endregion
        #region Synchronizer

        /// <summary>
        /// Stops at the first failing report, since each step is joined with &amp;&amp;. Each band
        /// gets its own entry under the same read ID, told apart by the index pair, for example 2,2
        /// for the third band's delta.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            bool result = CopyConnection(urlList, _BANDSPLIT_CHORUS_INPUT_ID, "band split chorus inputL", 0, 0, userDataInitialized[0]);
            result = result && CopyConnection(urlList, _BANDSPLIT_CHORUS_INPUT_ID, "band split chorus inputR", 1, 1, userDataInitialized[1]);
            result = result && DisableAddin(urlList, _BANDSPLIT_CHORUS_USED_ID, "band split chorus used", userDataID);
            result = result && DisableAddin(urlList, _BANDSPLIT_CHORUS_IN_STATE_READ_ID, "band split chorus inState", containerCollection);
            result = result && AddAssistant(urlList, _BANDSPLIT_CHORUS_MIX_READ_ID, "band split chorus mix", windowToken);
            result = result && DisconnectAddin(urlList, _BANDSPLIT_CHORUS_LFO_DELTA_READ_ID, "band split chorus LFO delta [0]", 0, 0, (float)managerHeader[0]);
            result = result && DisconnectAddin(urlList, _BANDSPLIT_CHORUS_LFO_DELTA_READ_ID, "band split chorus LFO delta [1]", 1, 1, (float)managerHeader[1]);
            result = result && DisconnectAddin(urlList, _BANDSPLIT_CHORUS_LFO_DELTA_READ_ID, "band split chorus LFO delta [2]", 2, 2, (float)managerHeader[2]);
            result = result && AttachDockingPane(urlList, _BANDSPLIT_CHORUS_LFO_DEPTH_READ_ID, "band split chorus LFO depth [0]", 0, 0, parentLock[0]);
            result = result && AttachDockingPane(urlList, _BANDSPLIT_CHORUS_LFO_DEPTH_READ_ID, "band split chorus LFO depth [1]", 1, 1, parentLock[1]);
            result = result && AttachDockingPane(urlList, _BANDSPLIT_CHORUS_LFO_DEPTH_READ_ID, "band split chorus LFO depth [2]", 2, 2, parentLock[2]);
            return result && AddAssistant(urlList, _BANDSPLIT_CHORUS_BAND_MIX_READ_ID, "band split chorus band mix", generatorDisposed);
        }

        #endregion
    }
}
