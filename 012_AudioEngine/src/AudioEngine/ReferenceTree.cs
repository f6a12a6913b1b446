using System;
using System.Collections.Generic;
using PRIRORA.Assigner;
using PRIRORA.UtilsLib;

namespace AudioEngine
{
    /// <summary>
    /// Gate Module
    /// </summary>
    public class ReferenceTree : ConfigResolver, MenuItemAttribute, LineTable {

        /// <summary>
        /// Default sample rate
        /// </summary>
        public const Double colorDisposed = 99999.000;

        /// <summary>
        /// In state
        /// </summary>
        private Boolean inState;

        /// <summary>
        /// Peak mode
        /// </summary>
        private Boolean peakMode;

        /// <summary>
        /// Slope
        /// </summary>
        private Double slope;

        /// <summary>
        /// Hold
        /// </summary>
        private Int32 hold;

        /// <summary>
        /// Depth
        /// </summary>
        private Double depth;

        /// <summary>
        /// Hysterisis
        /// </summary>
        private Double hysteresis;

        /// <summary>
        /// Threshold
        /// </summary>
        private Double threshold;

        /// <summary>
        /// Attack scaled state variable
        /// </summary>
        private Double attack;

        /// <summary>
        /// Release scaled state variable
        /// </summary>
        private Double release;

        /// <summary>
        /// Sidechain write group
        /// </summary>
        private UInt32 sideChainWriteGroup;

        /// <summary>
        /// Sidechain read group
        /// </summary>
        private UInt32 sideChainReadGroup;

        /// <summary>
        /// Trailing parameter
        /// </summary>
        private Double trailingParameter;

        /// <summary>
        /// Construct this module
        /// </summary>
        /// <param name="config">Config</param>
        /// <param name="consumer">Consumer</param>
        public ReferenceTree(BuilderOptions config, Int32 consumer)
            : base(config, consumer,
                804, 806,
                826, 828, 830,
                838, MemoryCollection.namesLength, MemoryCollection.userDataInitialized,
                new List<Int32> { 2, 3 }) {
                    // initialise fields
                    DisposeSymbol();
                }

        /// <summary>
        /// Reset all editable fields to their default values as defined by the Blacklight help file
        /// </summary>
        public override void DisposeSymbol()
        {

            // set state as unloaded
            userDataInitialized = MemoryCollection.cancelInitialized;
            // Both routes go back to the unloaded value; this.lockPosition is the sidechain route,
            // sent by LoadMenu.
            lockPosition = MemoryCollection.cancelInitialized;

            // Reset editable fields 
            inState = false;
            peakMode = false;
            // The sample rate resets to the colorDisposed placeholder, 99999, until a real rate is
            // set.
            timerInitialized = colorDisposed;
            slope = 0;
            hold = 0;
            depth = 0;
            hysteresis = 0;
            threshold = 0;
            attack = 0;
            release = 0;
            categoryList = false;
            // Both filter frequencies default to 1 and are sent as Single.
            parentSession = 1;
            optionsToken = 1;
            sideChainWriteGroup = (UInt32)SaveDialog;
            sideChainReadGroup = (UInt32)SaveDialog;
            trailingParameter = 0;
        }

        /// <summary>
        /// Send UDP message from editable fields
        /// </summary>
        /// <param name="destination">Destination address of message</param>
        public override void HideNetwork(BuilderOptions destination)
        {
            // Message 800 is read by position; the device expects inState between SaveDialog and
            // the route, unlike the reverb layout.
            lock (categoryID)
            {
                // load a message with new values
                ConfigQueue recMessage = ConfigQueue.UnregisterEditor(800, 128);

                // write unchanging parameters
                recMessage.DisconnectDialog(SaveDialog);
                recMessage.QuoteOptions(inState);
                recMessage.DisconnectDialog(userDataInitialized);
                recMessage.DisconnectDialog(LoadMenu());
                recMessage.QuoteOptions(peakMode);
                // The sample rate stays a Double, through ExtractBuilder, rather than being
                // narrowed to Single like the other values.
                recMessage.ExtractBuilder(timerInitialized);

                // Write editable parameters
                recMessage.CheckMenuItem((Single)slope);
                // hold is an Int32 and goes out through the Int32 writer, as the hold setter sends it.
                recMessage.DisconnectDialog(hold);
                recMessage.CheckMenuItem((Single)depth);
                recMessage.CheckMenuItem((Single)hysteresis);
                recMessage.CheckMenuItem((Single)threshold);
                recMessage.CheckMenuItem((Single)attack);
                recMessage.CheckMenuItem((Single)release);
                // The filter flag, both filter frequencies, both groups and the trailing parameter
                // follow the gate parameters in this fixed order.
                recMessage.QuoteOptions(categoryList);
                recMessage.CheckMenuItem((Single)parentSession);
                recMessage.CheckMenuItem((Single)optionsToken);
                recMessage.RebuildImage(sideChainWriteGroup);
                recMessage.RebuildImage(sideChainReadGroup);
                // The trailing parameter is sent here but is not among the AddView writes.
                recMessage.CheckMenuItem((Single)trailingParameter);

                // send message to mostcontrol via device module
                destination.DeleteToolbox(recMessage, false);
            }
        }

        #region MenuItemAttribute Members

        public Boolean FindToolbar
        {
            set
            {
                lock (categoryID)
                {
                    inState = value;
                    // The setter ids run even from 802 to 836, and AddView uses the odd id just
                    // above each.
                    DisposeToolbar(802, inState);
                }
            }
        }

        #endregion

        #region GateParameters Members

        public Boolean SelectDevice
        {
            set
            {
                lock (categoryID)
                {
                    peakMode = value;
                    DisposeToolbar(824, peakMode);
                }
            }
        }

        /// <summary>
        /// Set slope
        /// </summary>
        /// <value></value>
        public Double UncheckBookmark
        {
            set
            {
                lock (categoryID)
                {
                    slope = value;
                    ReplaceRegistry(810, (Single)slope);
                }
            }
        }

        /// <summary>
        /// Set hold
        /// </summary>
        /// <value></value>
        public Int32 ViewProject
        {
            set
            {
                lock (categoryID)
                {
                    hold = value;
                    OrderDisk(812, hold);
                }
            }
        }

        /// <summary>
        /// Set Depth
        /// </summary>
        /// <value></value>
        public Double UpdateEmulator
        {
            set
            {
                lock (categoryID)
                {
                    depth = value;
                    ReplaceRegistry(814, (Single)depth);
                }
            }
        }

        /// <summary>
        /// Set Hysterisis
        /// </summary>
        /// <value></value>
        public Double EditProcess
        {
            set
            {
                lock (categoryID)
                {
                    hysteresis = value;
                    ReplaceRegistry(816, (Single)hysteresis);
                }
            }
        }

        /// <summary>
        /// Set Threshold
        /// </summary>
        /// <value></value>
        public Double NavigateDialog
        {
            set
            {
                lock (categoryID)
                {
                    threshold = value;
                    ReplaceRegistry(818, (Single)threshold);
                }
            }
        }

        /// <summary>
        /// Set Attack scaled state variable
        /// </summary>
        /// <value></value>
        public Double HideRegistry
        {
            set
            {
                lock (categoryID)
                {
                    attack = value;
                    ReplaceRegistry(820, (Single)attack);
                }
            }
        }

        /// <summary>
        /// Set Release scaled state variable
        /// </summary>
        /// <value></value>
        public Double PublishView
        {
            set
            {
                lock (categoryID)
                {
                    release = value;
                    ReplaceRegistry(822, (Single)release);
                }
            }
        }

        /// <summary>
        /// Set sidechain write group
        /// </summary>
        /// <value></value>
        public UInt32 IncreaseTreeNode
        {
            set
            {
                lock (categoryID)
                {
                    sideChainWriteGroup = value;
                    DisableCommand(832, sideChainWriteGroup);
                }
            }
        }

        /// <summary>
        /// Set sidechain read group
        /// </summary>
        /// <value></value>
        public UInt32 ReduceControl
        {
            set
            {
                lock (categoryID)
                {
                    sideChainReadGroup = value;
                    DisableCommand(834, sideChainReadGroup);
                }
            }
        }

        /// <summary>
        /// Set trailing parameter
        /// </summary>
        /// <value></value>
        public Double OpenClient
        {
            set
            {
                lock (categoryID)
                {
                    trailingParameter = value;
                    ReplaceRegistry(836, (Single)trailingParameter);
                }
            }
        }

        #endregion

        #region ConfigResolver Members

        /// <summary>
        /// Send UDP message to configure the framework
        /// </summary>
        /// <param name="destination">Message destination address</param>
        /// <returns>Boolean indicating writing config successfully</returns>
        public override Boolean AddView(EditorConverter destination)
        {
            // load a message with current values
            Boolean requestSent = true;
            // Unlike the reverb and generator, the && stops at the first failed write, so later
            // parameters are not sent.
            requestSent = requestSent && CopyFunction(destination, 805, "gate input route", userDataInitialized);
            requestSent = requestSent && CopyFunction(destination, 807, "gate sidechain route", LoadMenu());
            requestSent = requestSent && DisableAddin(destination, 803, "gate inState", inState);
            requestSent = requestSent && DisableAddin(destination, 825, "gate peakMode", peakMode);
            // The sample rate is the only Double field written, through AddAssistant.
            requestSent = requestSent && AddAssistant(destination, 839, "gate sample rate", timerInitialized);
            requestSent = requestSent && QuoteStub(destination, 811, "gate slope", (Single)slope);
            requestSent = requestSent && CopyFunction(destination, 813, "gate hold", hold);
            requestSent = requestSent && QuoteStub(destination, 815, "gate depth", (Single)depth);
            requestSent = requestSent && QuoteStub(destination, 817, "gate hyst", (Single)hysteresis);
            requestSent = requestSent && QuoteStub(destination, 819, "gate threshold", (Single)threshold);
            requestSent = requestSent && QuoteStub(destination, 821, "gate attack", (Single)attack);
            requestSent = requestSent && QuoteStub(destination, 823, "gate release", (Single)release);
            requestSent = requestSent && DisableAddin(destination, 827, "gate filt in", categoryList);
            requestSent = requestSent && QuoteStub(destination, 829, "gate HPF normalised frequency", (Single)parentSession);
            requestSent = requestSent && QuoteStub(destination, 831, "gate LPF normalised frequency", (Single)optionsToken);
            requestSent = requestSent && QuoteAspect(destination, 833, "gate sidechain write group", sideChainWriteGroup);
            requestSent = requestSent && QuoteAspect(destination, 835, "gate sidechain read group", sideChainReadGroup);
            return requestSent;
        }

        #endregion

    }

}
