using System;
using PRIRORA.Assigner;
using PRIRORA.PriroraAdministration;
using PRIRORA.PriroraCommunication;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    public abstract class ToolbarTable : RegistryEventArgs, ToolboxDesigner
    {
        protected ToolbarTable(XmlFileFactory reader, Int32 devNum, Int32 controlid, Int32 ucid, Int32 oid, Int32 soid, Int32 neroid, Int32 cntrid)
            : base(reader, devNum)
        {
            // Each id is used both to write a field and as the handle for the getters' stored
            // values; the getters return the local copy without reading the device.
            uriInstance = controlid;
            addressLength = ucid;
            rootSession = oid;
            filterHeader = soid;
            childValues = neroid;
            parentUserData = cntrid;
        }

        /// <summary>
        /// Set to the initial state:
        ///     AllocateForm = false
        ///     ChangePartition = false
        ///     CloseXmlFile = 2
        ///     FormatMemory = 2
        ///     NavigateTextFile = false
        /// </summary>
        public override void QuoteServer()
        {
            // The force mute flag is left unchanged by this reset.
            lastMessage = false;
            activeUrl = false;
            namesInitialized = 2u;
            variableList = 2u;
            variableEnabled = false;
        }

        /// <summary>
        /// Gets or sets the force mute flag.
        /// </summary>
        public bool ListNetwork
        {
            get { return cancelCount; }
            set
            {
                lock (uriCache)
                {
                    cancelCount = value;
                    OrderTextFile(uriInstance, cancelCount);
                }
            }
        }

        /// <summary>
        /// Gets or sets the auto mins update flag
        /// </summary>
        public bool AllocateForm
        {
            get { return lastMessage; }
            set
            {
                lock (uriCache)
                {
                    lastMessage = value;
                    OrderTextFile(addressLength, lastMessage);
                }
            }
        }

        /// <summary>
        /// Gets or sets the duck flag (for gain reduction).
        /// </summary>
        public bool ChangePartition
        {
            get { return activeUrl; }
            set
            {
                lock (uriCache)
                {
                    activeUrl = value;
                    OrderTextFile(rootSession, activeUrl);
                }
            }
        }

        /// <summary>
        /// Gets or sets the contents of the nodePool field.
        /// <para>NodePool field selects the input port.</para>
        /// </summary>
        public StereoMonitoringLegChoice CloseXmlFile
        {
            // The stored uint is cast back to the enum, so a value written outside the enum range
            // comes back unnamed.
            get { return (StereoMonitoringLegChoice)namesInitialized; }
            set
            {
                lock (uriCache)
                {
                    // Sent to the device as an unsigned integer.
                    namesInitialized = (uint)value;
                    ProcessProcess(filterHeader, namesInitialized);
                }
            }
        }

        /// <summary>
        /// Gets and sets the contents of the duck field, used to include gain
        /// reduction (INCLUDE) or not (OFF).
        /// </summary>
        public StereoMonitoringLegChoice FormatMemory
        {
            get { return (StereoMonitoringLegChoice)variableList; }
            set
            {
                lock (uriCache)
                {
                    variableList = (uint)value;
                    ProcessProcess(childValues, variableList);
                }
            }
        }

        /// <summary>
        /// Gets an sets the flag to input port a or port b
        /// </summary>
        public bool NavigateTextFile
        {
            get { return variableEnabled; }
            set
            {
                lock (uriCache)
                {
                    variableEnabled = value;
                    OrderTextFile(parentUserData, variableEnabled);
                }
            }
        }

        private bool cancelCount;

        private bool lastMessage;

        private bool activeUrl;

        private uint namesInitialized;

        private uint variableList;

        private bool variableEnabled;

        private readonly Int32 uriInstance;

        private readonly Int32 addressLength;

        private readonly Int32 rootSession;

        private readonly Int32 filterHeader;

        private readonly Int32 childValues;

        private readonly Int32 parentUserData;
   }
}
