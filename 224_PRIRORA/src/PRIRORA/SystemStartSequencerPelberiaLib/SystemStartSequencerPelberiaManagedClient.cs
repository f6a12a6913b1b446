using System;

using PRIRORA.NetworkClientManagerLib;
using PRIRORA.NetworkDatabaseLib;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Managed client specifc to the services provided by the SystemStartSequencerPelberia service.
    /// </summary>
    internal sealed class SystemStartSequencerPelberiaManagedClient : IDisposable
    {
        /// <summary>
        /// Managed client constructor.
        /// </summary>
        /// <param name="endpointUri">Full network URI to the SystemStartSequencerPelberia service.</param>
        /// <param name="callback">Callback object.</param>
        public SystemStartSequencerPelberiaManagedClient(Uri endpointUri, ISystemStartSequencerPelberiaCallback callback)
        {
            ManagedClient = new DuplexManagedClient<ISystemStartSequencerPelberiaService, ISystemStartSequencerPelberiaCallback>(callback, endpointUri, null, SystemStartSequencerPelberiaBindings.GetServiceBindings());
        }

        /// <summary>
        /// Managed client object.
        /// </summary>
        public DuplexManagedClient<ISystemStartSequencerPelberiaService, 
        ISystemStartSequencerPelberiaCallback> ManagedClient { get; private set; }

        /// <summary>
        /// Dispose implementation.
        /// </summary>
        /// <param name="disposing">Set to true to finalize all objects.</param>
        private void Dispose(bool disposing)
        {
            if (!m_disposed)
            {
                if (disposing)
                {
                    ManagedClient.Close();
                    ManagedClient = null;
                }
            }

            m_disposed = true;
        }

        /// <summary>
        /// IDisposable implementation.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private bool m_disposed = false;

    }
}
