namespace PRIRORA.IODevice.Parameter
{
    /// <summary>
    /// Known valued Command argument keys
    /// </summary>
    public enum CommandArgument
    {
        /// <summary>
        /// Operand is device IO Name.  Required for all.
        /// </summary>
        DeviceIoName = 0,

        /// <summary>
        /// Operand is of type int and defines the <see cref="IODevice.DeviceIOCollections"/> subtype.
        /// SDK fills this with <see cref="DeviceIOCollection.TypeIndex"/>
        /// </summary>
        IoStyle,

        /// <summary>
        /// Operand is of type int and defines the IO number; supplied as an argument to the delegate
        /// for persing by the object. SDK fills this from network.
        /// </summary>
        IoNumber,

        /// <summary>
        /// Operand (string) is the name of the sparameter
        /// </summary>
        ParamName,

        /// <summary>
        /// Operand is of type ushort and defines the raw value of the IO. This key is only required by
        /// some clients.  Some clients (EvoX, HC common lib) set this value.
        /// </summary>
        Value
    }
}
