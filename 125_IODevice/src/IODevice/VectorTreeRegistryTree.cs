namespace PRIRORA.IODevice
{
    /* Provide the AcceptedValues in a 
     * static class just to avoid duplicating poorly
     * maintainable literal strings in multiple
     * places.*/
    public static class VectorTreeRegistryTree
    {
        /// <summary>
        /// Must match what bool.TryParse accepts, because it is shown as the accepted input for
        /// yes/no parameters.
        /// </summary>
        public static string urlList = "\"True\", \"False\"";
    }
}
