/*
 * Builds and owns the parts of the production-automation system and publishes the most recently
 * built instance through TheSystem. The constructor creates the configuration, message handler,
 * value pusher, groups and showfile-load assignments first. It then builds the network stream from
 * the comms config and message handler. Several parts receive this instance while it is still
 * being built.
 */
using PRIRORA.ConsoleRouting;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using AudioServer;
using DeviceTable = AudioServer.DeviceTable;

namespace PRIRORA.AudioServer.ProductionAutomation
{
    public class ProdAutoSystem
    {

        public ProdAutoSystem()
        {
            config = new StreamDesigner(this);
            // The comms configuration must exist before comms is created below, because the
            // NetworkStream constructor reads it through CommsConfig.
            commsConfig = new DialogSet(false, true, 1500, 5, true, 10, 10000);
            // Incoming messages reach this dispatcher once it is passed to the NetworkStream
            // below.
            rxMessageHandler = new ActivitySerializer();
            controlValuePusher = new DeviceTable(this);
            groups = new PathProvider();
            showfileLoadAssignments = new DatabaseAttribute(this);
            // ServerService is constructed before theSystem is set, so during its constructor
            // TheSystem still returns any earlier instance, or null if there is none.
            new ServerService(this);

            comms = new NetworkStream(CommsConfig,
                                                 RxMessageHandler);
            // theSystem is set only after comms exists, and NodeDictionary is created afterwards,
            // so it can see this instance through TheSystem.
            theSystem = this;
            new NodeDictionary(this);
        }

        internal NetworkStream Comms
        {
            get
            {
                return comms;
            }
        }
        internal StreamDesigner Config
        {
            get
            {
                return config;
            }
        }
        internal DialogSet CommsConfig
        {
            get
            {
                return commsConfig;
            }
        }
        internal ActivitySerializer RxMessageHandler
        {
            get
            {
                return rxMessageHandler;
            }
        }

        internal DeviceTable ControlValuePusher
        {
            get
            {
                return controlValuePusher;
            }
        }
        internal PathProvider Groups
        {
            get
            {
                return groups;
            }
        }

        internal DatabaseAttribute ShowfileLoadAssignments
        {
            get
            {
                return showfileLoadAssignments;
            }
        }


        /// <summary>
        /// Returns null until the first ProdAutoSystem has been built. Each later construction
        /// replaces the value.
        /// </summary>
        public static ProdAutoSystem TheSystem
        {
            get
            {
                return theSystem;
            }
        }
        public void InitConnection()
        {
            // Calls DisconnectFunction on the network stream.
            Comms.DisconnectFunction();
        }

        private readonly NetworkStream comms;

        private readonly StreamDesigner config;

        private readonly DialogSet commsConfig;

        private readonly ActivitySerializer rxMessageHandler;

        private readonly DeviceTable controlValuePusher;

        private readonly PathProvider groups;

        private readonly DatabaseAttribute showfileLoadAssignments;

        private static ProdAutoSystem theSystem;
    }
}
