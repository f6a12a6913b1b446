using System;
using System.Collections.Generic;
using System.Linq;
using Parameter;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;
using PRIRORA.Utils;

namespace AudioEngine
{
    /// <summary>
    /// Manages an UAES framing sample rate converter module, which will convert consumer and
    /// professional digital audio to feed device core inputs either synchronously or
    /// asynchronously.  This class partly implements the transition to DSPIO use from IODevice
    /// use for the PriroraCentral server.
    /// </summary>
    public abstract class DriveProvider : ProcessService, StreamAttribute, ToolboxDesigner, DialogInvoker
    {
        /// <summary>
        /// Describes the collection of subnetworks in this UAES card
        /// </summary>
        public struct ResourceService
        {
            /// <summary>
            /// Utility for the non-drift compensated synchronous mode
            /// </summary>
            public XmlFileContext queryID;

            /// <summary>
            /// Utility for the drift compensated asynchronous mode
            /// </summary>
            public XmlFileContext activeFont;
        }

        /// <summary>
        /// Value for a custom ConnectConfiguration properties.
        /// </summary>
        public const Double activePropStore = 99999;

        /// <summary>
        /// Object to store objects in an array
        /// </summary>
        protected System.Collections.Generic.List<DriveProvider.ResourceService> variableID;

        /// <summary>
        /// UAES ches sd ctrl items
        /// </summary>
        protected System.Collections.Generic.List<QueueSet> previousLog;

        /// <summary>
        /// Number of configured/available subdevices on this device.
        /// </summary>
        private readonly Int32 outputAvailable;

        /// <summary>
        /// Base of the Prirora parameter IDs returned by SavePartition.
        /// </summary>
        private readonly Int32 queryList;

        /// <summary>
        /// Storage for device/subdevice setting of the UAES channel pairs
        /// output buffer.
        /// </summary>
        protected Int32[] propStoreSet;

        /// <summary>
        /// Force mute flag
        /// </summary>
        protected bool cancelCount;

        /// <summary>
        /// Control if the source pair is converted to the core clock or follows it.
        /// false = RENSAVIA framing clock is master, true = DSP core clock is master.
        /// NOTE: "NOSI" setting means the converter asynchronous wnhen the RENSAVIA source
        /// is connected, otherwise the converter synchornously reverts to the core cock
        /// on frames (silence padding) when the RENSAVIA source is disconnected.
        /// </summary>
        protected double reasonEnabled;

        /// <summary>
        /// Fader ducked value
        /// </summary>
        protected uint parentName;

        /// <summary>
        /// Connection monitor setting
        /// </summary>
        protected float variablePosition;

        /// <summary>
        /// Connection server setting
        /// </summary>
        protected float handlerMap;

        /// <summary>
        /// Shortcut flag for setting the DriveProvider channel pairs
        /// Bit aka bool in the list indicates if the DriveProvider is being used.
        /// </summary>
        protected bool[] @lock;

        /// <summary>
        /// The DriveProvider meter value.
        /// </summary>
        protected float wrapperSet;

        /// <summary>
        /// Child PriroraCentral Parameter ID for the output device/subdevice assignment
        /// </summary>
        private readonly Int32 lineEnabled;

        /// <summary>
        /// Child writer id for the force mute flag
        /// </summary>
        private readonly Int32 uriInstance;

        /// <summary>
        /// Child PriroraCentral Parameter ID for the UAES sample rate mode
        /// </summary>
        private readonly Int32 keywordsMap;

        /// <summary>
        /// Child writer id for the duck gain setting
        /// </summary>
        private readonly Int32 currentAddress;

        /// <summary>
        /// Child writer id for the connection monitor setting
        /// </summary>
        private readonly Int32 parentOutput;

        /// <summary>
        /// Child writer of the mon parameter
        /// </summary>
        private readonly Int32 filterHandle;

        /// <summary>
        /// Child writer id for the connection server setting
        /// </summary>
        private readonly Int32 lineAvailable;

        /// <summary>
        /// Child writer id for the String Message parameter
        /// </summary>
        private readonly Int32 nextCaption;

        /// <summary>
        /// Child writer id for the UAES channel pairs check box list
        /// </summary>
        private readonly Int32 nextContainer;

        /// <summary>
        /// Create the FileDrive object
        /// </summary>
        /// <param name="reader">PriroraCentral parameter pointer for this object</param>
        /// <param name="devNum">Device number of this object</param>
        /// <param name="xCvrts">Converter items passed to the base class.</param>
        /// <param name="axiOff">Number of subdevices on this device.</param>
        /// <param name="numChInC">Base of the Prirora parameter IDs returned by SavePartition.</param>
        /// <param name="outputBufferid">Child PriroraCentral ID for the output device/subdevice assignment.</param>
        /// <param name="forceMuteid">Child PriroraCentral ID of the force mute flag</param>
        /// <param name="sampleRateModeid">Child PriroraCentral ID for the UAES sample rate mode select parameter.</param>
        /// <param name="duckid">Child PriroraCentral ID for the duck gain setting.</param>
        /// <param name="monid">Child PriroraCentral ID for the connection monitor setting.</param>
        /// <param name="mid">Child PriroraCentral ID of the mon parameter.</param>
        /// <param name="serverid">Child PriroraCentral ID for the connection server setting.</param>
        /// <param name="msgid">Child PriroraCentral ID for the String Message parameter</param>
        /// <param name="chechBoxid">Child PriroraCentral ID for the Checkbox List parameter</param>
        protected DriveProvider(XmlFileFactory reader, Int32 devNum, List<XmlFileContext> xCvrts, Int32 axiOff,
                                Int32 numChInC, Int32 outputBufferid, Int32 forceMuteid, Int32 sampleRateModeid,
                                Int32 duckid, Int32 monid, Int32 mid, Int32 serverid, Int32 msgid, Int32 chechBoxid)
            : base(reader, devNum, xCvrts)
        {
            // The same value is returned by both EditAssembly and DisconnectDomain.
            outputAvailable = axiOff;
            queryList = numChInC;
            lineEnabled = outputBufferid;
            uriInstance = forceMuteid;
            keywordsMap = sampleRateModeid;
            currentAddress = duckid;
            parentOutput = monid;
            filterHandle = mid;
            lineAvailable = serverid;
            nextCaption = msgid;
            nextContainer = chechBoxid;
        }

        /// <summary>
        /// Return an array of the tuples storing the DSPIO parameters
        /// </summary>
        public System.Collections.Generic.IList<DriveProvider.ResourceService> UncheckNode
        {
            get
            {
                // Read-only wrapper; the list must be assigned by a derived class before this is
                // read.
                return variableID.AsReadOnly();
            }
        }

        /// <summary>
        /// Number of desired/available ASKs (subdevices) on an UAES device
        /// </summary>
        public override Int32 EditAssembly
        {
            get
            {
                return outputAvailable;
            }
        }

        /// <summary>
        /// The current number of configured/available ASKs (subdevices) on an UAES device
        /// </summary>
        public override Int32 DisconnectDomain
        {
            get
            {
                return outputAvailable;
            }
        }

        /// <summary>
        /// Update an device output over the central client, then the device feedback to apply the change.
        /// </summary>
        /// <param name="index">Output to set</param>
        /// <param name="value">Value to set the output to</param>
        public override void UpdateOutline(Int32 index, Int32 value)
        {
            lock (uriCache)
            {
                // propStoreSet must be allocated by a derived class; an index out of its range
                // throws before anything is sent.
                propStoreSet[index] = value;
                IncreaseNetwork(lineEnabled, index, propStoreSet[index]);
            }
        }

        /// <summary>
        /// Return the current output assignment
        /// </summary>
        /// <param name="index">Output to return</param>
        /// <returns>The stored output assignment</returns>
        public override Int32 FreeConfig(Int32 index)
        {
            Int32 retVal;
            lock (uriCache)
            {
                retVal = propStoreSet[index];
            }
            return retVal;
        }

        /// <summary>
        /// Get the PriroraCentral ID from the XMLindex
        /// </summary>
        /// <param name="index">The XMLindex to convert to Prirora channel numbering</param>
        /// <returns>A PriroraCentral Parameter ID corresponding to the XMLindex</returns>
        public override Int32 SavePartition(Int32 index)
        {
            // Channels of each device follow one another. For example, a base of 1000 with 2
            // subdevices on device 3 gives 1000 + 6 + index.
            return queryList +
                    (DisconnectDomain * ExtractTeltanex) + index;
        }

        /// <summary>
        /// Set the forceMute flag, which overrides any gain and mute settings for the fader.
        /// </summary>
        public bool ListNetwork
        {
            set
            {
                lock (uriCache)
                {
                    cancelCount = value;
                    OrderTextFile(uriInstance, cancelCount);
                }
            }
        }

        double DialogInvoker.AllocateMenu
        {
            set
            {
                lock (uriCache)
                {
                    reasonEnabled = value;
                    // Explicit interface member, so it is reachable only through a DialogInvoker
                    // reference.
                    IncreaseControl(keywordsMap, reasonEnabled);
                }
            }
        }

        /// <summary>
        /// The managed items of this converter
        /// </summary>
        public System.Collections.Generic.IList<QueueSet> SortClient
        {
            get
            {
                // Returns the list itself, not a read-only wrapper, so callers can change it.
                return previousLog;
            }
        }

        /// <summary>
        /// Set the fader ducked value
        /// </summary>
        public uint CheckMemory
        {
            set
            {
                lock (uriCache)
                {
                    parentName = value;
                    ProcessProcess(currentAddress, parentName);
                }
            }
        }

        /// <summary>
        /// Set the connection monitor setting
        /// </summary>
        public float ExtractEditor
        {
            set
            {
                lock (uriCache)
                {
                    variablePosition = value;
                    CloseTeltanex(parentOutput, variablePosition);
                }
            }
        }

        /// <summary>
        /// Set the connection server setting
        /// </summary>
        public float OrderLine
        {
            set
            {
                lock (uriCache)
                {
                    handlerMap = value;
                    CloseTeltanex(lineAvailable, handlerMap);
                }
            }
        }

        /// <summary>
        /// Set one entry of the channel pairs check box list.
        /// </summary>
        /// <param name="index">Entry to set; out of range entries are ignored</param>
        /// <param name="value">New state of the entry</param>
        public void DisableGroup(Int32 index, bool value)
        {
            // Out-of-range indexes return without writing, unlike UpdateOutline, which throws.
            if (index < 0 || index >= @lock.Length)
                return;
            lock (uriCache)
            {
                @lock[index] = value;
                UpdateView(nextContainer, index, @lock[index]);
            }
        }

        /// <summary>
        /// Trigger the String Message parameter
        /// </summary>
        public void EditDialog()
        {
            lock (uriCache)
            {
                // A trigger: it always sends true and keeps no local state.
                OrderTextFile(nextCaption, true);
            }
        }

        /// <summary>
        /// Trigger the mon parameter
        /// </summary>
        public void ViewPackage()
        {
            lock (uriCache)
            {
                OrderTextFile(filterHandle, true);
            }
        }
    }
}
