namespace SolteRen.ConMon
{
    /// <summary>
    /// Builds the query that asks a device for its Dante software and firmware versions (message type 96, answered by a versions update of the same type).
    /// </summary>
    public sealed class VersionsQueryMessageFactory
    {
        public VersionsQueryMessageFactory()
        {
        }

        public static TxMessage BuildMessage(string deviceName)
        {
            return Build(deviceName, 96, "versions query");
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
