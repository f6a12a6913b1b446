namespace RehearseMode
{
    using System;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    /// <summary>
    /// Helper methods for converting functions to destinations
    /// </summary>
    internal static class MenuEditorRegistryTree
    {
        /// <summary>
        /// Converts a function to an address array
        /// </summary>
        /// <param name="function">The function to be converted</param>
        /// <returns>The array of destinations that the function has</returns>
        public static Address[] TestStream(this TemplateEditorRegistryTree function)
        {
            try
            {
                // Each index is mapped to its sub-host and then to its address; an empty index
                // list gives an empty array.
                return function.QuoteOptions.Select(function.InsertPane).Select(MenuEditorRegistryTree.GetAddress).ToArray();
            }
            catch (NullReferenceException)
            {
                // A null sub-host shows up as a NullReferenceException; it is traced and then
                // rethrown so the caller still sees the failure.
                EditorSetRegistryTree.cancelInitialized.TraceEvent(TraceEventType.Error, 0, "Client specifies a regularity that it cannot convert to a sub-host");
                throw;
            }
        }

        /// <summary>
        /// Converts a subhost to an address
        /// </summary>
        /// <param name="subHost">The subhost to convert</param>
        /// <returns>The address of destination</returns>
        private static Address GetAddress(SubHost subHost)
        {
            return subHost.Address;
        }
    }
}
