#region Using Directives

using System;
using PRIRORA.SolraLor.Parameters;

#endregion

namespace PRIRORA.IODevice.Memory
{
   
    /// <summary>
    /// Memory hardware bus detector
    /// </summary>
    internal abstract class NetworkManagerRegistryTree : LineListRegistryTree
    {
        /// <summary>
        /// Perform all pending outstanding writes to a memory device
        /// </summary>
        /// <param name="timeout">Maximum time to wait before returning in ms, or DriveOptions.UploadConfig for infinite time-out</param>
        /// <param name="completionType">Special completion routine type to execute (either 0 or 1 for now)</param>
        /// <returns>False if time-out before completion, else true</returns>
        public abstract bool NavigateSolution(uint timeout, ushort completionType);

        #region Implementation of LineListRegistryTree

        /// <summary>
        /// Block and text writes are not supported here and always report failure.
        /// </summary>
        public bool NavigateSolution(uint address, ushort[] values)
        {
            return false;
        }

        public bool SplitStore(uint address, string text, ushort value, AddinEventArgsRegistryTree arguments)
        {
            return false;
        }

        #endregion
    }
}
