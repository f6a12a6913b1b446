/*
 * Holds the parameters of one classic phaser node and exchanges them with the DSP. The constructor
 * passes fixed ids to the NodeService base and applies defaults through DisposeSymbol. Each
 * write-only property stores its value under the inherited categoryID lock and sends that one
 * parameter with an even id, while HideNetwork sends all values in one message with id 2500.
 * AddView passes each value, with the odd id one above its setter's id, to a helper chosen by
 * type, and stops at the first helper that returns false.
 */
using DspIO;
using Options;
using PRIRORA.Severity;
using System;
using System.Threading;

namespace AudioEngine
{
    public class ServerLayout : NodeService, MenuItemAttribute, NetworkTable
    {
        /// <summary>
        /// The base receives the target and cancelInitialized together with 2506 and
        /// MemoryCollection.childId; the defaults are applied after the base constructor has
        /// finished.
        /// </summary>
        public ServerLayout(BuilderOptions urlList, Int32 cancelInitialized)
            : base(urlList, cancelInitialized, 2506, MemoryCollection.childId)
        {
            DisposeSymbol();
        }
        /// <summary>
        /// Resets the node to defaults: timerInitialized, labelled sampleRate in AddView, becomes
        /// 44100 and logID, the poles value, becomes 1, while the other phaser parameters become 0
        /// or false. userDataID and SaveDialog are not reset here.
        /// </summary>
        public override void DisposeSymbol()
        {
            userDataInitialized = MemoryCollection.cancelInitialized;
            containerCollection = false;
            childGenerator = 0;
            pathHandle = 0;
            windowToken = 0;
            propStoreInitialized = 0;
            managerHeader = 0;
            parentLock = 0;
            versionCache = 0;
            timerInitialized = 44100;
            logID = 1;
        }

        /// <summary>
        /// Sends the full state in one message while holding categoryID. The write order fixes each
        /// value's position, and the writer follows the field type: CheckMenuItem for Single,
        /// ExtractBuilder for Double and DisconnectDialog for Int32 values.
        /// </summary>
        public override void HideNetwork(BuilderOptions urlList)
        {
            var gridLayout = false;
            Monitor.Enter(categoryID, ref gridLayout);
            try
            {
                var parentVersion = ConfigQueue.UnregisterEditor(2500, 128);
                parentVersion.DisconnectDialog(SaveDialog);
                parentVersion.QuoteOptions(userDataID);
                parentVersion.QuoteOptions(containerCollection);
                parentVersion.DisconnectDialog(userDataInitialized);
                parentVersion.CheckMenuItem(childGenerator);
                parentVersion.CheckMenuItem(pathHandle);
                parentVersion.ExtractBuilder(windowToken);
                parentVersion.ExtractBuilder(propStoreInitialized);
                parentVersion.CheckMenuItem(managerHeader);
                parentVersion.ExtractBuilder(parentLock);
                parentVersion.CheckMenuItem(versionCache);
                parentVersion.ExtractBuilder(timerInitialized);
                parentVersion.DisconnectDialog(logID);
                urlList.DeleteToolbox(parentVersion, false);
            }
            finally
            {
                if (gridLayout)
                {
                    Monitor.Exit(categoryID);
                }
            }
        }

        /// <summary>
        /// inState flag, labelled so in AddView; its setter sends it with 2504, and AddView uses
        /// 2505.
        /// </summary>
        private Boolean containerCollection;
        public Boolean FindToolbar
        {
            // Every setter holds categoryID while it stores and sends, so HideNetwork, which takes
            // the same lock, never sends a half-updated value; the properties have no getters.
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    containerCollection = value;
                    DisposeToolbar(2504, containerCollection);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// dezipCoeff; sent with 2510 through ReplaceRegistry, the Single path, and passed to
        /// AddView's helper with 2511.
        /// </summary>
        private Single childGenerator;
        public Single EditAssembly
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    childGenerator = value;
                    ReplaceRegistry(2510, childGenerator);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// dezipCoeffPoles; sent with 2514, with 2515 used in AddView.
        /// </summary>
        private Single pathHandle;
        public Single BatchBuildReference
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    pathHandle = value;
                    ReplaceRegistry(2514, pathHandle);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// Mix level; sent with 2508 through BuildComponent, the Double path, with 2509 used in
        /// AddView.
        /// </summary>
        private Double windowToken;
        public Double GenerateOutline
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    windowToken = value;
                    BuildComponent(2508, windowToken);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// Feedback; sent with 2520, with 2521 used in AddView.
        /// </summary>
        private Double propStoreInitialized;
        public Double ChangeResource
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    propStoreInitialized = value;
                    BuildComponent(2520, propStoreInitialized);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// LFODelta; sent with 2522, with 2523 used in AddView.
        /// </summary>
        private Single managerHeader;
        public Single RemoveAssistant
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    managerHeader = value;
                    ReplaceRegistry(2522, managerHeader);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// LFODepth; sent with 2524, with 2525 used in AddView.
        /// </summary>
        private Double parentLock;
        public Double ReduceDatabase
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    parentLock = value;
                    BuildComponent(2524, parentLock);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// centerFreq; sent with 2516, with 2517 used in AddView.
        /// </summary>
        private Single versionCache;
        public Single CopyToolbar
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    versionCache = value;
                    ReplaceRegistry(2516, versionCache);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// Sample rate for the phaser, 44100 by default; sent with 2518, with 2519 used in AddView.
        /// </summary>
        private Double timerInitialized;
        /// <summary>
        /// Explicit interface implementation, so this setter can only be reached through a
        /// NetworkTable reference.
        /// </summary>
        Double NetworkTable.QuoteConnection
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    timerInitialized = value;
                    BuildComponent(2518, timerInitialized);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }

        /// <summary>
        /// Poles count, 1 by default; sent with 2512 through OrderDisk, the Int32 path, with 2513
        /// used in AddView.
        /// </summary>
        private Int32 logID;
        public Int32 QuoteMemory
        {
            set
            {
                var gridLayout = false;
                Monitor.Enter(categoryID, ref gridLayout);
                try
                {
                    logID = value;
                    OrderDisk(2512, logID);
                }
                finally
                {
                    if (gridLayout)
                    {
                        Monitor.Exit(categoryID);
                    }
                }
            }
        }
        /// <summary>
        /// Passes each parameter with its odd id, a label and its current value to the helper for
        /// its type: CopyFunction for Int32, DisableAddin for Boolean, QuoteStub for Single and
        /// AddAssistant for Double values. The &amp;&amp; chain short-circuits, so after the first
        /// false the remaining helpers are not called and false is returned. Unlike the setters, it
        /// does not take categoryID.
        /// </summary>
        public override Boolean AddView(EditorConverter urlList)
        {
            var libPath = true;
            libPath = libPath && CopyFunction(urlList, 2507, "classic phaser input route", userDataInitialized);
            libPath = libPath && DisableAddin(urlList, 2503, "classic phaser used", userDataID);
            libPath = libPath && DisableAddin(urlList, 2505, "classic phaser inState", containerCollection);
            libPath = libPath && QuoteStub(urlList, 2511, "classic phaser dezipCoeff", childGenerator);
            libPath = libPath && QuoteStub(urlList, 2515, "classic phaser dezipCoeffPoles", pathHandle);
            libPath = libPath && AddAssistant(urlList, 2509, "classic phaser mix", windowToken);
            libPath = libPath && AddAssistant(urlList, 2521, "classic phaser feedback", propStoreInitialized);
            libPath = libPath && QuoteStub(urlList, 2523, "classic phaser LFODelta", managerHeader);
            libPath = libPath && AddAssistant(urlList, 2525, "classic phaser LFODepth", parentLock);
            libPath = libPath && QuoteStub(urlList, 2517, "classic phaser centerFreq", versionCache);
            libPath = libPath && AddAssistant(urlList, 2519, "classic phaser sampleRate", timerInitialized);
            libPath = libPath && CopyFunction(urlList, 2513, "classic phaser poles", logID);
            return libPath;
        }
    }
}
