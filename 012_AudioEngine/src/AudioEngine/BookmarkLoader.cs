/*
 * Holds the Auto BPM settings and keeps three views of them in step. Each setter stores a value
 * and forwards it under its write ID. HideNetwork puts every field into a versioned record for
 * urlList.DeleteToolbox, and AddView reports every field under its matching read ID. Each value
 * type has its own helper family: a float setter goes through ReplaceRegistry, is written with
 * CheckMenuItem and is reported with QuoteStub. The constructor runs DisposeSymbol, so defaults
 * exist before any setter or snapshot, and setters and HideNetwork share the categoryID lock, so a
 * snapshot cannot interleave with a setter.
 */
using System;

using PRIRORA.UtilsLib;

namespace AudioEngine
{
    public sealed class BookmarkLoader : ConnectionEditor, MenuItemAttribute, LineTable
    {
        /// <summary>
        /// _AutoBPM_VERSION tags the HideNetwork record. The rest come in pairs: an even write ID
        /// used by the setters and the odd read ID one above it used by AddView, such as 6910 and
        /// 6911 for the HPF frequency. _AutoBPM_READ_ID is only read, _AutoBPM_SPEED_ID has no read
        /// partner here, and AutoBpmDataPushReceiver listens on 6929.
        /// </summary>
        private const int _AutoBPM_VERSION = 6900;
        private const int _AutoBPM_READ_ID = 6903;
        private const int _AutoBPM_INPUT_ROUTE_ID = 6904;
        private const int _AutoBPM_INPUT_ROUTE_READ_ID = 6905;
        private const int _AutoBPM_WRITE_GROUP_ID = 6906;
        private const int _AutoBPM_WRITE_GROUP_READ_ID = 6907;
        private const int _AutoBPM_READ_GROUP_ID = 6908;
        private const int _AutoBPM_READ_GROUP_READ_ID = 6909;
        private const int _AutoBPM_HPF_FREQ_ID = 6910;
        private const int _AutoBPM_HPF_FREQ_READ_ID = 6911;
        private const int _AutoBPM_LPF_FREQ_ID = 6912;
        private const int _AutoBPM_LPF_FREQ_READ_ID = 6913;
        private const int _AutoBPM_FILT_IN_STATE_ID = 6914;
        private const int _AutoBPM_FILT_IN_STATE_READ_ID = 6915;
        private const int _AutoBPM_SENSIVITY_ID = 6916;
        private const int _AutoBPM_SENSIVITY_READ_ID = 6917;
        private const int _AutoBPM_SMOOTHING_ID = 6918;
        private const int _AutoBPM_SMOOTHING_READ_ID = 6919;
        private const int _AutoBPM_MIN_PULSE_MS_ID = 6920;
        private const int _AutoBPM_MIN_PULSE_MS_READ_ID = 6921;
        private const int _AutoBPM_MAX_PULSE_MS_ID = 6922;
        private const int _AutoBPM_MAX_PULSE_MS_READ_ID = 6923;
        private const int _AutoBPM_PAUSE_ID = 6924;
        private const int _AutoBPM_PAUSE_READ_ID = 6925;
        private const int _AutoBPM_USE_FREQ_DOMAIN_ID = 6926;
        private const int _AutoBPM_USE_FREQ_DOMAIN_READ_ID = 6927;
        private const int _AutoBPM_SPEED_ID = 6928;

        /// <summary>
        /// NODE_ID holds the input route; InsertToolbar sets it, it is sent with
        /// _AutoBPM_INPUT_ROUTE_ID, and it is recorded and reported as a uint.
        /// </summary>
        private int NODE_ID;
        private uint bundleDescription;
        private uint drive;
        private float valuesMap;
        private float outputMap;
        private bool firstUrl;
        private float optionsLength;
        private float documentCollection;
        private double screenEnabled;
        private double eventNode;
        private bool lineEnabled;
        private bool versionPosition;

        #region Constructor

        public BookmarkLoader(BuilderOptions urlList, int cancelInitialized)
            : base(urlList, cancelInitialized, new ContextProvider(25, cancelInitialized))
        {
            DisposeSymbol();
        }

        /// <summary>
        /// Resets every field: the route to MemoryCollection.cancelInitialized, both groups to
        /// SaveDialog, HPF and LPF to 50 and 20000, sensitivity and smoothing to 0.5, pulse limits
        /// to 120 and 2000 ms, and all three flags to off.
        /// </summary>
        public override void DisposeSymbol()
        {
            NODE_ID = MemoryCollection.cancelInitialized;
            drive = (uint)SaveDialog;
            bundleDescription = (uint)SaveDialog;
            valuesMap = 50f;
            outputMap = 20000f;
            firstUrl = false;

            lineEnabled = false;
            documentCollection = 0.5f;
            optionsLength = 0.5f;
            screenEnabled = 120;
            eventNode = 2000;
            versionPosition = false;
        }

        /// <summary>
        /// Builds the record under the lock so all fields come from one moment. The write order is
        /// the record's layout and differs from the declaration order: the two double pulse limits
        /// come last, after the pause and FFT flags, so a new field has to be placed with that
        /// layout in mind.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            lock (categoryID)
            {
                // Each type has its own writer: uint via RebuildImage, bool via QuoteOptions,
                // float via CheckMenuItem and double via ExtractBuilder.
                ConfigQueue options = ConfigQueue.UnregisterEditor(_AutoBPM_VERSION, 128);
                options.RebuildImage((uint)SaveDialog);
                options.QuoteOptions(userDataID);
                options.RebuildImage((uint)NODE_ID);
                options.RebuildImage(bundleDescription);
                options.RebuildImage(drive);
                options.CheckMenuItem(valuesMap);
                options.CheckMenuItem(outputMap);
                options.QuoteOptions(firstUrl);
                options.CheckMenuItem(optionsLength);
                options.CheckMenuItem(documentCollection);
                options.QuoteOptions(lineEnabled);
                options.QuoteOptions(versionPosition);
                options.ExtractBuilder(screenEnabled);
                options.ExtractBuilder(eventNode);
                urlList.DeleteToolbox(options, false);
            }
        }

        #endregion
        #region Overrides

        public override int AllocateActivator { get { return 1; } }
        public override int CopyVector { get { return 2; } }

        /// <summary>
        /// Only the second argument is used; it becomes the input route and is sent at once, both
        /// inside the lock, so ReplaceActivity and HideNetwork see the stored route only after it
        /// has been sent.
        /// </summary>
        public override void InsertToolbar(int urlList, int cancelInitialized)
        {
            lock (categoryID)
            {
                NODE_ID = cancelInitialized;
                OrderDisk(_AutoBPM_INPUT_ROUTE_ID, NODE_ID);
            }
        }

        /// <summary>
        /// Returns the stored route whatever the argument; the field is read inside the lock and
        /// returned after the lock is released.
        /// </summary>
        public override int ReplaceActivity(int urlList)
        {
            int result;
            lock (categoryID)
            {
                result = NODE_ID;
            }
            return result;
        }

        /// <summary>
        /// Picks a MemoryCollection base by the argument and offsets it by SaveDialog: 1 selects
        /// nodeLength, and every other value, including 0 and negatives, selects userDataPosition.
        /// </summary>
        public override int SplitContext(int urlList)
        {
            if (urlList != 1)
                return MemoryCollection.userDataPosition + SaveDialog;
            else
                return MemoryCollection.nodeLength + SaveDialog;
        }

        #endregion

        #region Object Properties

        public bool FindToolbar { set { } }

        /// <summary>
        /// Write-only; stores the write group in drive and sends it with _AutoBPM_WRITE_GROUP_ID
        /// through the uint helper DisableCommand.
        /// </summary>
        public uint IncreaseTreeNode
        {
            set
            {
                lock (categoryID)
                {
                    drive = value;
                    DisableCommand(_AutoBPM_WRITE_GROUP_ID, drive);
                }
            }
        }

        /// <summary>
        /// Same pattern as IncreaseTreeNode, for the read group kept in bundleDescription.
        /// </summary>
        public uint ReduceControl
        {
            set
            {
                lock (categoryID)
                {
                    bundleDescription = value;
                    DisableCommand(_AutoBPM_READ_GROUP_ID, bundleDescription);
                }
            }
        }

        // HPF Frequency for BPM input signal
        public float SearchOptions
        {
            set
            {
                lock (categoryID)
                {
                    valuesMap = value;
                    ReplaceRegistry(_AutoBPM_HPF_FREQ_ID, valuesMap);
                }
            }
        }

        // LPF Frequency for BPM input signal
        public float GenerateAspect
        {
            set
            {
                lock (categoryID)
                {
                    outputMap = value;
                    ReplaceRegistry(_AutoBPM_LPF_FREQ_ID, outputMap);
                }
            }
        }

        // Filtered input signal State
        public bool ViewReference
        {
            set
            {
                lock (categoryID)
                {
                    firstUrl = value;
                    DisposeToolbar(_AutoBPM_FILT_IN_STATE_ID, firstUrl);
                }
            }
        }

        //  sensitivity for detecting a beat instant
        public float SortGroup
        {
            set
            {
                lock (categoryID)
                {
                    optionsLength = value;
                    ReplaceRegistry(_AutoBPM_SENSIVITY_ID, optionsLength);
                }
            }
        }

        // percentage value by which to smooth 
        public float FreeDatabase
        {
            set
            {
                lock (categoryID)
                {
                    documentCollection = value;
                    ReplaceRegistry(_AutoBPM_SMOOTHING_ID, documentCollection);
                }
            }
        }

        // minimal pulse duration in milliseconds
        public double ProcessMenuItem
        {
            set
            {
                lock (categoryID)
                {
                    screenEnabled = value;
                    BuildComponent(_AutoBPM_MIN_PULSE_MS_ID, screenEnabled);
                }
            }
        }

        // maximal pulse duration in milliseconds
        public double CloseMethod
        {
            set
            {
                lock (categoryID)
                {
                    eventNode = value;
                    BuildComponent(_AutoBPM_MAX_PULSE_MS_ID, eventNode);
                }
            }
        }

        // pause
        public bool CloseServer
        {
            set
            {
                lock (categoryID)
                {
                    lineEnabled = value;
                    DisposeToolbar(_AutoBPM_PAUSE_ID, lineEnabled);
                }
            }
        }

        // use FFT to find BPM
        public bool DisableGroup
        {
            set
            {
                lock (categoryID)
                {
                    versionPosition = value;
                    DisposeToolbar(_AutoBPM_USE_FREQ_DOMAIN_ID, versionPosition);
                }
            }
        }

        /// <summary>
        /// Unlike the setters above, the speed is forwarded without being stored, so it appears
        /// neither in the HideNetwork record nor in AddView.
        /// </summary>
        public void DeployActivity(double urlList)
        {
            lock (categoryID)
            {
                BuildComponent(_AutoBPM_SPEED_ID, urlList);
            }
        }

        #endregion
        #region Synchronizer

        /// <summary>
        /// Reports every stored setting under its read ID. Every call runs even after an earlier
        /// one fails, because a failure only clears the result and never skips a call. If the HPF
        /// report returns false, the remaining eight still run and the method returns false.
        /// </summary>
        public override bool AddView(EditorConverter urlList)
        {
            bool result = QuoteAspect(urlList, _AutoBPM_INPUT_ROUTE_READ_ID, "Auto BPM InputRoute", (uint)NODE_ID);
            result = !DisableAddin(urlList, _AutoBPM_READ_ID, "Auto BPM Used", userDataID) ? false : result;
            result = !QuoteAspect(urlList, _AutoBPM_READ_GROUP_READ_ID, "Auto BPM ReadGroup", bundleDescription) ? false : result;
            result = !QuoteAspect(urlList, _AutoBPM_WRITE_GROUP_READ_ID, "Auto BPM WriteGroup", drive) ? false : result;
            result = !QuoteStub(urlList, _AutoBPM_HPF_FREQ_READ_ID, "Auto BPM HpfFreq", valuesMap) ? false : result;
            result = !QuoteStub(urlList, _AutoBPM_LPF_FREQ_READ_ID, "Auto BPM LpfFreq", outputMap) ? false : result;
            result = !DisableAddin(urlList, _AutoBPM_FILT_IN_STATE_READ_ID, "Auto BPM FiltInState", firstUrl) ? false : result;
            result = !QuoteStub(urlList, _AutoBPM_SENSIVITY_READ_ID, "Auto BPM Sensitivity", optionsLength) ? false : result;
            result = !QuoteStub(urlList, _AutoBPM_SMOOTHING_READ_ID, "Auto BPM Smoothing", documentCollection) ? false : result;
            result = !AddAssistant(urlList, _AutoBPM_MIN_PULSE_MS_READ_ID, "Auto BPM MinPulseMs", screenEnabled) ? false : result;
            result = !AddAssistant(urlList, _AutoBPM_MAX_PULSE_MS_READ_ID, "Auto BPM MaxPulseMs", eventNode) ? false : result;
            result = !DisableAddin(urlList, _AutoBPM_PAUSE_READ_ID, "Auto BPM Pause", lineEnabled) ? false : result;
            return !DisableAddin(urlList, _AutoBPM_USE_FREQ_DOMAIN_READ_ID, "Auto BPM UseFreqDomain", versionPosition) ? false : result;
        }

        #endregion
    }
}
