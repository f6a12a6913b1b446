/*
 * Abstract base whose only IHostsDanteDeviceIO member, the DanteDeviceIO property, throws
 * NotSupportedException.
 */
using PRIRORA.SolraLor;
using System;
using System.Collections.Generic;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Provides some default behaviors for the <see cref="IHostsDanteDeviceIO"/>
    /// interface.
    /// </summary>
    internal abstract class TreeNodeInvokerStubLoader : IHostsDanteDeviceIO
    {
        protected TreeNodeInvokerStubLoader()
        {
        }

        /// <summary>
        /// Explicit implementation, so it is reached only through the interface. Any read throws,
        /// and DeploymentInvokerStubLoader reads this property from its host.
        /// </summary>
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO { get { throw new NotSupportedException(); } }
    }
}
