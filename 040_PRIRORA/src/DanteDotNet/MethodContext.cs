using SolteRen;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using System;
using System.Collections.Concurrent;
using System.Diagnostics;

namespace PRIRORA.DanteDotNet
{
    /// <summary>
    /// Represents the context for a Dante method.
    /// </summary>
    internal sealed class MethodContext
    {
        /// <summary>
        /// Configured devices.
        /// </summary>
        private readonly ComponentHelper _devices;

        /// <summary>
        /// ConMon client.
        /// </summary>
        private PRIRORA.DanteDotNet.ConMon.Client _conMonClient;

        /// <summary>
        /// Log messager.
        /// </summary>
        private readonly TraceSource _traceSource;

        /// <summary>
        /// OS interface indices.
        /// </summary>
        private PerNetworkResources<Int32> _osInterfaceIndices;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="devices">Configured devices.</param>
        /// <param name="logger">Trace source for logging.</param>
        public MethodContext(ComponentHelper devices, TraceSource logger)
        {
            // Neither argument is checked, so a null here surfaces only when a caller uses it.
            _devices = devices;
            _traceSource = logger;
        }

        /// <summary>
        /// Gets the devices.
        /// </summary>
        /// <value>
        /// The devices.
        /// </value>
        public ComponentHelper Devices
        {
            get { return _devices; }
        }

        /// <summary>
        /// Gets or sets the conmon client.
        /// </summary>
        /// <value>
        /// The conmon client.
        /// </value>
        public PRIRORA.DanteDotNet.ConMon.Client ConMonClient
        {
            get { return _conMonClient; }

            // The client is assigned after construction, so ConMonClient may be null until it is
            // set.
            set { _conMonClient = value; }
        }

        /// <summary>
        /// Gets the trace source.
        /// </summary>
        /// <value>
        /// The trace source.
        /// </value>
        public TraceSource TraceSource
        {
            get { return _traceSource; }
        }

        /// <summary>
        /// Gets or sets the os interface indices.
        /// </summary>
        /// <value>
        /// The os interface indices.
        /// </value>
        public PerNetworkResources<Int32> OsInterfaceIndices
        {
            get { return _osInterfaceIndices; }

            // Like ConMonClient, this starts out null and has to be set before anything reads it.
            set { _osInterfaceIndices = value; }
        }
    }
}
