/*
 * Holds the Reverb's parameters in private fields and keeps the device in step with them through
 * three paths. ConnectTeltanex loads the default values. CopyLine sends the whole state as one
 * message of type 1400. Each write-only setter stores one value and sends only that parameter with
 * its own command ID. FormatPartition passes every cached value, with an ID and a text label, to
 * the base-class helpers and stops at the first one that returns false. Every path that sends or
 * changes a value first takes the Monitor lock on nameHandle, so a full send and a
 * single-parameter update never interleave.
 */
using System;
using System.Threading;

namespace AudioEngine
{
    /// <summary>
    /// This class handles the parameter definitions and messages needed to support the Reverb
    /// </summary>
    public sealed class EditorType : NetworkManager, MenuStream, StreamAttribute
    {
        /// <summary>
        /// Object member variables
        /// </summary>
        private bool dataMap;			// inState
        /// <summary>
        /// Six of the seven parameters that follow, roomSize through LPFFreqW0, are stored as
        /// double but narrowed to float each time they are sent or passed to FormatPartition. A
        /// value that is exact as a double may therefore arrive rounded.
        /// </summary>
        private double nextCategory; // roomSize
        private double categoryHandle; // dampLevel
        private double idCollection; // dryWet
        private double color; // inputGain
        private double handlerHandle; // outputGain
        private double captionHeader; // HPFFreqW0
        private double childData; // LPFFreqW0
        private int childName; // preDelay
        /// <summary>
        /// The two buffer groups and the format index are unsigned. They go out through PrintFile
        /// in CopyLine and through ReplaceMemory in their setters.
        /// </summary>
        private uint nextUrl; // writeGroup
        private uint colorInitialized; // readGroup
        private uint firstCancel; // formatIndex

        /// <summary>
        /// The base receives 1406, the number that FormatPartition's own comment names as this
        /// component's type, together with 7104. The cached state is set up only after the base
        /// constructor returns.
        /// </summary>
        public EditorType(ContextDictionary childHandler, int sessionPosition)
            : base(childHandler, sessionPosition, 1406, 7104)
        {
            ConnectTeltanex();
        }

        /// <summary>
        /// Resets every parameter to its default: room size and damp level 50, dry/wet and both
        /// gains 0, both filter W0 values 1, pre-delay 0, format index 0. The reset sends nothing.
        /// CopyLine must follow for the device to see these values.
        /// </summary>
        public override void ConnectTeltanex()
        {
            dataMap = true;
            previousUserData = 0; // input route
            nextCategory = 50;
            categoryHandle = 50;
            idCollection = 0;
            color = 0;
            handlerHandle = 0;
            captionHeader = 1;
            childData = 1;
            childName = 0;
            // Both buffer groups default to this component's own SplitTreeNode value, so a fresh
            // instance writes to and reads from the same group.
            nextUrl = (uint)SplitTreeNode; // writeGroup
            colorInitialized = (uint)SplitTreeNode; // readGroup
            firstCancel = 0; // formatIndex
        }

        /// <summary>
        /// Sends the complete reverb state in a single message. The order of the writes is the
        /// field layout of the message, so reordering, adding or removing a write shifts every
        /// later field for whoever reads it.
        /// </summary>
        public override void CopyLine()
        {
            PathDesigner message;
            bool lockTaken = false;
            object lockObject = default;

            try
            {
                // lockObject is assigned inside the Enter call so that the finally block releases
                // exactly the object that was locked. lockTaken ensures Exit runs only if Enter
                // actually acquired the lock.
                System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);

                // The message is built with type 1400 and 8192. Nothing is sent until
                // SearchPackage and DisconnectBookmark run at the end.
                message = PathDesigner.ShowDockingPane(1400, 8192);

                // input route
                message.HideXmlFile(SplitTreeNode);
                message.HideXmlFile(previousUserData);
                // used, inState
                message.SelectDevice(containerInstance);
                message.SelectDevice(dataMap);

                // room size, damp level, dry/wet, gains, filters
                message.IncreaseServer((float)nextCategory);
                message.IncreaseServer((float)categoryHandle);
                message.IncreaseServer((float)idCollection);
                message.IncreaseServer((float)color);
                message.IncreaseServer((float)handlerHandle);
                message.IncreaseServer((float)captionHeader);
                message.IncreaseServer((float)childData);

                // pre-delay, buffer groups, format
                message.HideXmlFile(childName);
                message.PrintFile(nextUrl);
                message.PrintFile(colorInitialized);
                message.PrintFile(firstCancel);

                // SearchPackage is called after the last field is written and before the message
                // is handed to idInstance. The second argument to DisconnectBookmark is false on
                // every send in this class.
                message.SearchPackage();
                idInstance.DisconnectBookmark(message, false);
            }
            finally
            {
                if (lockTaken)
                    System.Threading.Monitor.Exit(lockObject);
            }
        }

        #region Message getters and setters

        /// <summary>
        /// Each setter in this region stores its value first and then sends only that one
        /// parameter. The cached field therefore always holds what was last sent, and a later
        /// CopyLine repeats it.
        /// </summary>
        public bool QuoteToolbox
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    dataMap = value;
                    // The boolean inState is sent with ID 1404. Its label ID in FormatPartition,
                    // 1405, is one higher. The same offset of one holds for every parameter that
                    // has a setter here.
                    HideDisk(1404, dataMap);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }
        #endregion

        public double SelectRegistry
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    nextCategory = value;
                    // For example, room size is set with 1408 and appears in FormatPartition as
                    // 1409. Damp level follows the same pattern with 1410 and 1411.
                    LoadPath(1408/*CMD_POST_RVB_SET_ROOMSIZE*/, (float)nextCategory);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public double DetachNode
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    categoryHandle = value;
                    LoadPath(1410/*CMD_POST_RVB_SET_DAMP_LEVEL*/, (float)categoryHandle);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public double IncreaseDockingPane
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    idCollection = value;
                    LoadPath(1412/*CMD_POST_RVB_SET_DRY_WET*/, (float)idCollection);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public double EditContext
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    color = value;
                    LoadPath(1424/*CMD_POST_RVB_SET_INPUT_GAIN*/, (float)color);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public double CopySolution
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    handlerHandle = value;
                    LoadPath(1426/*CMD_POST_RVB_SET_OUTPUT_GAIN*/, (float)handlerHandle);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public double SortBookmark
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    captionHeader = value;
                    LoadPath(1414/*CMD_POST_RVB_SET_HPF*/, (float)captionHeader);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public double PrintBitmap
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    childData = value;
                    LoadPath(1416/*CMD_POST_RVB_SET_LPF */, (float)childData);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public int AllocateBitmap
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    childName = value;
                    // Pre-delay is the only int parameter, so it goes through UnregisterForm
                    // rather than LoadPath.
                    UnregisterForm(1418/*CMD_POST_RVB_SET_PREDELAY*/, childName);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public uint CleanMenuItem
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    nextUrl = value;
                    // The three unsigned parameters (write group 1420, read group 1422, format
                    // index 1428) all go through ReplaceMemory.
                    ReplaceMemory(1420/*CMD_POST_RVB_SET_WRITE_GROUP*/, nextUrl);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public uint ToggleAction
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    colorInitialized = value;
                    ReplaceMemory(1422/*CMD_POST_RVB_SET_READ_GROUP*/, colorInitialized);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        public uint CloneDockingPane
        {
            set
            {
                bool lockTaken = false;
                object lockObject = default;

                try
                {
                    System.Threading.Monitor.Enter(lockObject = nameHandle, ref lockTaken);
                    firstCancel = value;
                    ReplaceMemory(1428/*CMD_POST_RVB_SET_FORMAT_INDEX*/, firstCancel);
                }
                finally
                {
                    if (lockTaken)
                        System.Threading.Monitor.Exit(lockObject);
                }
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops at the first helper that returns false, and none of the later
        /// helpers are called. An early failure therefore hides the state of every parameter after
        /// it.
        /// </summary>
        public override bool FormatPartition()
        {
            // type 1406
            bool result = true;
            // Input route (1407) and the used flag (1403) have no setter in this class. The values
            // passed for them come from the base-class members previousUserData and
            // containerInstance.
            result = result && ReplaceDomain(1407, "reverb input route", previousUserData);
            result = result && CleanSymbol(1403, "reverb m_used", containerInstance);
            result = result && CleanSymbol(1405, "reverb inState", dataMap);

            result = result && OrderMemory(1409, "reverb m_roomSize", (float)nextCategory);
            result = result && OrderMemory(1411, "reverb m_dampLevel", (float)categoryHandle);
            result = result && OrderMemory(1413, "reverb m_dryWet", (float)idCollection);
            result = result && OrderMemory(1425, "reverb m_inputGain", (float)color);
            result = result && OrderMemory(1427, "reverb m_outputGain", (float)handlerHandle);
            result = result && OrderMemory(1415, "reverb m_HPFFreqW0", (float)captionHeader);
            result = result && OrderMemory(1417, "reverb m_LPFFreqW0", (float)childData);
            result = result && ReplaceDomain(1419, "reverb m_preDelay", childName);
            result = result && ExtractQueue(1421, "reverb m_writeGroup", nextUrl);
            result = result && ExtractQueue(1423, "reverb m_readGroup", colorInitialized);
            result = result && ExtractQueue(1429, "reverb m_formatIndex", firstCancel);

            return result;
        }
    }
}
