using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;


namespace PatchRouting
{
    internal interface StoreOptionsDriveConverter
    {

        /// <summary>
        /// Returns a direction map for export from a source address.
        /// </summary>
        /// <param name="address">Source address.</param>
        /// <param name="error">A return string specifying if any errors occured.</param>
        /// <returns>Returns a direction map representing the GUI direction
        /// settings.</returns>
        DriveStackDriveConverter CleanAspect(Address address, out string error);


        /// <summary>
        /// Returns the address imported from a CSV file.
        /// </summary>
        /// <param name="directionMap">The imported direction map</param>
        /// <param name="error">Any errors that occured</param>
        /// <returns>A valid source device address if one exits. Otherwise, null.</returns>
        Address? SortVector(DriveStackDriveConverter directionMap, out string error);

    }
}
