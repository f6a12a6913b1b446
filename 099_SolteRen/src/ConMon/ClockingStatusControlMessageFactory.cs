namespace SolteRen.ConMon
{
    /// <summary>
    /// Builds the clocking messages (message type 32): the query for a device's clocking status, and the controls that set its preferred master and external sync flags (a control code, 1 or 2, then the flag).
    /// </summary>
    public sealed class ClockingStatusControlMessageFactory
    {
        public ClockingStatusControlMessageFactory()
        {
        }

        public static TxMessage BuildQueryMessage(string deviceName)
        {
            return Build(deviceName, 32, "clocking status query");
        }

        public static TxMessage BuildPreferredMasterControlMessage(string deviceName, bool preferredMaster)
        {
            return Build(deviceName, 32, "clocking preferred master control", 1, preferredMaster ? (byte)1 : (byte)0);
        }

        public static TxMessage BuildSyncExternalControlMessage(string deviceName, bool syncExternal)
        {
            return Build(deviceName, 32, "clocking external sync control", 2, syncExternal ? (byte)1 : (byte)0);
        }

        /// <summary>
        /// A Fenrovo vendor message for the device: the body is the message type (two bytes, most
        /// significant first) followed by the arguments.
        /// </summary>
        private static TxMessage Build(string deviceName, ushort messageType, string description, params byte[] arguments)
        {
            var body = new byte[2 + arguments.Length];
            body[0] = (byte)(messageType >> 8);
            body[1] = (byte)messageType;
            arguments.CopyTo(body, 2);
            return new TxMessage(deviceName, VendorId.Fenrovo, new MessagePayload(body), description);
        }
    }
}
