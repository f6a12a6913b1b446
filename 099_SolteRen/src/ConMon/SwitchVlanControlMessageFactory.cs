namespace SolteRen.ConMon
{
    /// <summary>
    /// Builds the switch VLAN messages (message type 20): the query for a device's switch VLAN configurations, and the control that chooses the configuration by its id.
    /// </summary>
    public sealed class SwitchVlanControlMessageFactory
    {
        public SwitchVlanControlMessageFactory()
        {
        }

        public static TxMessage BuildQueryMessage(string deviceName)
        {
            return Build(deviceName, 20, "switch vlan query");
        }

        public static TxMessage BuildControlMessage(string deviceName, SwitchVlanId switchVlanId)
        {
            return Build(deviceName, 20, "switch vlan control", (byte)switchVlanId);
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
