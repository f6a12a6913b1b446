using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;


namespace PatchRouting
{
    internal interface PackageDesignerDriveConverter
    {

        /// <summary>
        /// Returns a valid list of headers to be used when exporting the 
        /// relevant routing GUI settings.
        /// </summary>
        string[] QuoteActivity { get; }

        /// <summary>
        /// Returns a routing dictionary for export from a source address.
        /// </summary>
        /// <param name="address">Source address</param>
        /// <param name="error">A return string specifying if any errors occured.</param>
        /// <returns>Returns the routing dictionary for export.</returns>
        BookmarkDictionaryDriveConverter DisposeStream(Address address, out string error);


        /// <summary>
        /// Returns the address imported from a CSV file.
        /// </summary>
        /// <param name="routing">The imported routing</param>
        /// <param name="error">Any errors that occured</param>
        /// <returns>A valid source device address if one exits. Otherwise, null</returns>
        Address? BatchBuildEmulator(BookmarkDictionaryDriveConverter routing, out string error);

    }
}
