#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor.Parameters;

#endregion

namespace PRIRORA.IODevice.Memory
{
    /// <summary>
    /// Provide an extension method for converting a device type to a connector type
    /// </summary>
    public static class TreeNodeStreamRegistryTree
    {
        #region Support

        /// <summary>
        /// Find the connector on which a device sits
        /// </summary>
        /// <param name="devices">Set of devices</param>
        /// <param name="chainIndex">Chain index</param>
        /// <param name="deviceType">Type of device that is attached to a connector</param>
        /// <returns>Connector</returns>
        public static ViewTypeRegistryTree ConnectWindow(
            this IEnumerable<ContextLayoutRegistryTree> devices, Int32 chainIndex, Int32 deviceType)
        {
            // ReSharper disable once ExceptionNotThrown
            return (devices.Where(item => item.IndexOnHost == chainIndex).OfType<ViewTypeRegistryTree>().
                FirstOrDefault(item => item.EnableEmulator((UInt32) deviceType)));
        }

        #endregion
    }
}
