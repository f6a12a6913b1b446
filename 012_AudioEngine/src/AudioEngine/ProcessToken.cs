/*
 * Holds the editable settings of one reverb instance and keeps a remote processor in step with
 * them. DisposeSymbol fills the fields with defaults, HideNetwork packs every field into one
 * message with id 1400, and each write-only property stores its field and at once sends that
 * single value under its own even id. AddView then reads each value back, and for every property
 * setter the read-back id is one above the setter's, so 1408 pairs with 1409. A shared lock on
 * categoryID keeps a full resend from interleaving with single-field updates.
 */
using System;
using PRIRORA.Assigner;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Reverb Module
    /// </summary>
    public sealed class ProcessToken : NodeService, MenuItemAttribute, LineTable
    {
        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="consumer">Consumer</param>
        public ProcessToken(BuilderOptions config, Int32 consumer)
            : base(config, consumer, 1406, MemoryCollection.filterInitialized)
        {
            // initialise fields
            DisposeSymbol();
        }

        /// <summary>
        /// In state
        /// </summary>
        private Boolean inState;

        /// <summary>
        /// Room size
        /// </summary>
        private Double roomSize;

        /// <summary>
        /// Damping level
        /// </summary>
        private Double dampLevel;

        /// <summary>
        /// Dry/Wet mix
        /// </summary>
        private Double dryWet;

        /// <summary>
        /// Input gain
        /// </summary>
        private Double inputGain;

        /// <summary>
        /// Output gain
        /// </summary>
        private Double outputGain;

        /// <summary>
        /// HPF cut-off frequency
        /// </summary>
        private Double hpfFrequency;

        /// <summary>
        /// LPF cut-off frequency
        /// </summary>
        private Double lpfFrequency;

        /// <summary>
        /// Pre delay
        /// </summary>
        private Int32 preDelay;

        /// <summary>
        /// Write Group
        /// </summary>
        private UInt32 writeGroup;

        /// <summary>
        /// Read Group
        /// </summary>
        private UInt32 readGroup;

        /// <summary>
        /// Format Index
        /// </summary>
        private UInt32 formatIndex;

        /// <summary>
        /// Reset all editable fields to their default values as defined by the Blacklight help file
        /// </summary>
        public override void DisposeSymbol()
        {
            // The constructor calls this, so a fresh instance and a reset one hold the same
            // values. None of these assignments sends anything, so the remote side only sees them
            // after HideNetwork runs.
            inState = true;
            // This value is written second in the HideNetwork payload and is read back under 1407
            // with the label "reverb input route".
            userDataInitialized = MemoryCollection.cancelInitialized;
            roomSize = 50;
            dampLevel = 50;
            dryWet = 0.0;
            inputGain = 0.0;
            outputGain = 0.0;
            hpfFrequency = 1;
            lpfFrequency = 1;
            preDelay = 0;
            // Both groups start equal to SaveDialog, the same value HideNetwork writes first in
            // the message.
            writeGroup = (UInt32)SaveDialog;
            readGroup = (UInt32)SaveDialog;
            formatIndex = 0;

        }

        public override void HideNetwork(BuilderOptions destination)
        {
            // Every setter takes the same lock, so the fields read here cannot change halfway
            // through building the message.
            lock (categoryID)
            {
                // The message is allocated with id 1400 and a size argument of 128. The order of
                // the writes below is the payload layout, so adding or moving a write changes what
                // the receiver decodes.
                ConfigQueue recMessage = ConfigQueue.UnregisterEditor(1400, 128);

                // write unchanging parameters
                recMessage.DisconnectDialog(SaveDialog);
                recMessage.DisconnectDialog(userDataInitialized);

                // Write editable parameters
                recMessage.QuoteOptions(userDataID);
                recMessage.QuoteOptions(inState);
                // The seven reverb parameters are held as Double but written as Single, the same
                // narrowing the setters and AddView apply. A value such as 0.1 therefore goes out,
                // and is compared, as the Single nearest to 0.1.
                recMessage.CheckMenuItem((Single)roomSize);
                recMessage.CheckMenuItem((Single)dampLevel);
                recMessage.CheckMenuItem((Single)dryWet);
                recMessage.CheckMenuItem((Single)inputGain);
                recMessage.CheckMenuItem((Single)outputGain);
                recMessage.CheckMenuItem((Single)hpfFrequency);
                recMessage.CheckMenuItem((Single)lpfFrequency);
                // preDelay is an Int32 and goes out through the Int32 writer, matching the
                // DisposePath setter.
                recMessage.DisconnectDialog(preDelay);
                // The two groups and the format index are UInt32 and use the unsigned writer, as
                // their setters do.
                recMessage.RebuildImage(writeGroup);
                recMessage.RebuildImage(readGroup);
                recMessage.RebuildImage(formatIndex);

                // send message to mostcontrol via device module
                destination.DeleteToolbox(recMessage, false);
            }
        }

        #region MenuItemAttribute Members

        /// <summary>
        /// The property is write-only: the value is stored and sent with id 1404, and AddView later
        /// reads it back with 1405.
        /// </summary>
        public Boolean FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    inState = value;
                    DisposeToolbar(1404, inState);
                }
            }
        }

        #endregion

        #region ReverbParameters Members

        /// <summary>
        /// Set Room size
        /// </summary>
        /// <value></value>
        public Double IncreaseForm
        {
            set
            {
                lock (categoryID)
                {
                    roomSize = value;
                    // Each Double setter follows this pattern: it stores the full Double and sends
                    // it as a Single, here under 1408. The stored Double is what HideNetwork and
                    // AddView use later.
                    ReplaceRegistry(1408, (Single)roomSize);
                }
            }
        }

        /// <summary>
        /// Set Damping level
        /// </summary>
        /// <value></value>
        public Double ConnectCommand
        {
            set
            {
                lock (categoryID)
                {
                    dampLevel = value;
                    ReplaceRegistry(1410, (Single)dampLevel);
                }
            }
        }

        /// <summary>
        /// Set Dry/Wet mix
        /// </summary>
        /// <value></value>
        public Double RegisterDeployment
        {
            set
            {
                lock (categoryID)
                {
                    dryWet = value;
                    ReplaceRegistry(1412, (Single)dryWet);
                }
            }
        }

        /// <summary>
        /// Set Input Gain
        /// </summary>
        /// <value></value>
        public Double SavePlugin
        {
            set
            {
                lock (categoryID)
                {
                    inputGain = value;
                    // Ids do not follow payload order. The gains use 1424 and 1426 but come before
                    // the pre delay (1418) in the HideNetwork payload, so a change to an id and a
                    // change to a payload position must be made separately.
                    ReplaceRegistry(1424, (Single)inputGain);
                }
            }
        }

        /// <summary>
        /// Set Output Gain
        /// </summary>
        /// <value></value>
        public Double RemoveNetwork
        {
            set
            {
                lock (categoryID)
                {
                    outputGain = value;
                    ReplaceRegistry(1426, (Single)outputGain);
                }
            }
        }

        /// <summary>
        /// Set HPF cut-off frequency
        /// </summary>
        /// <value></value>
        public Double DeletePage
        {
            set
            {
                lock (categoryID)
                {
                    hpfFrequency = value;
                    ReplaceRegistry(1414, (Single)hpfFrequency);
                }
            }
        }

        /// <summary>
        /// Set LPF cut-off frequency
        /// </summary>
        /// <value></value>
        public Double SplitReference
        {
            set
            {
                lock (categoryID)
                {
                    lpfFrequency = value;
                    ReplaceRegistry(1416, (Single)lpfFrequency);
                }
            }
        }

        /// <summary>
        /// Set Pre Delay ticks [integer]
        /// </summary>
        /// <value></value>
        public Int32 DisposePath
        {
            set
            {
                lock (categoryID)
                {
                    preDelay = value;
                    // Pre delay goes out as an Int32 through OrderDisk, so fractional ticks cannot
                    // be expressed. A negative value is passed on unchanged.
                    OrderDisk(1418, preDelay);
                }
            }
        }

        /// <summary>
        /// Set Write Group
        /// </summary>
        /// <value></value>
        public UInt32 IncreaseTreeNode
        {
            set
            {
                lock (categoryID)
                {
                    writeGroup = value;
                    // The group and format index setters send a UInt32 through DisableCommand,
                    // under 1420, 1422 and 1428.
                    DisableCommand(1420, writeGroup);
                }
            }
        }

        /// <summary>
        /// Set Read Group
        /// </summary>
        /// <value></value>
        public UInt32 ReduceControl
        {
            set
            {
                lock (categoryID)
                {
                    readGroup = value;
                    DisableCommand(1422, readGroup);
                }
            }
        }

        /// <summary>
        /// Set Format Index id
        /// </summary>
        /// <value></value>
        public UInt32 ResolveControl
        {
            set
            {
                lock (categoryID)
                {
                    formatIndex = value;
                    DisableCommand(1428, formatIndex);
                }
            }
        }

        #endregion

        #region ConfigStub Members

        /// <summary>
        /// Send UDP message to configure the framework
        /// </summary>
        /// <param name="destination">Message destination address</param>
        /// <returns>Boolean indicating writing config successfully</returns>
        public override Boolean AddView(EditorConverter destination)
        {
            // load a message with current values
            Boolean requestSent = CopyFunction(destination, 1407, 
                "reverb input route", userDataInitialized);
            // Each check runs before its result is combined, so a failed check does not skip the
            // later ones, and requestSent only drops to false and never returns to true. For
            // example, if 1403 fails and all the others pass, every remaining read-back still runs
            // and the method returns false.
            requestSent = !DisableAddin(destination, 1403, 
                "reverb m_used", userDataID) ? false : requestSent;
            requestSent = !DisableAddin(destination, 1405, 
                "reverb inState", inState) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1409,
                "reverb m_roomSize", (Single)roomSize) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1411,
                "reverb m_dampLevel", (Single)dampLevel) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1413,
                "reverb m_dryWet", (Single)dryWet) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1425,
                "reverb m_inputGain", (Single)inputGain) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1427,
                "reverb m_outputGain", (Single)outputGain) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1415,
                "reverb m_HPFFreqW0", (Single)hpfFrequency) ? false : requestSent;
            requestSent = !QuoteStub(destination, 1417, 
                "reverb m_LPFFreqW0", (Single)lpfFrequency) ? false : requestSent;
            requestSent = !CopyFunction(destination, 1419, 
                "reverb m_preDelay", preDelay) ? false : requestSent;
            requestSent = !QuoteAspect(destination, 1421, 
                "reverb m_writeGroup", writeGroup) ? false : requestSent;
            requestSent = !QuoteAspect(destination, 1423, 
                "reverb m_readGroup", readGroup) ? false : requestSent;
            requestSent = !QuoteAspect(destination, 1429,
                "reverb m_formatIndex", formatIndex) ? false : requestSent;

            // The result is true only when every one of the fourteen checks returned true.
            return requestSent;
        }

        #endregion

    }
}
