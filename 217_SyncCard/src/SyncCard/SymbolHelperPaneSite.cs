namespace SyncCard
{
    /// <summary>
    /// message send by the X86 to read generic FPID and LUID data 
    /// </summary>
    public class SymbolHelperPaneSite : System.EventArgs
    {
        private readonly byte[] cookie;

        /// <summary>
        /// store the cookie for reading Generic Fpd or Luid 
        /// </summary>
        /// <param name="message">array of bytes containing the cookie</param>
        public SymbolHelperPaneSite(byte[] message)
        {
            // The array is kept by reference, so later changes made by the caller show through
            // RebuildNode.
            cookie = message;
        }

        /// <summary>
        /// returns the cookie containing the generic read or write command
        /// </summary>
        public byte[] RebuildNode => cookie;
    }
}
