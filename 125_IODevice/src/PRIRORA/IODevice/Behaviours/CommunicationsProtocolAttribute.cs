using System;

namespace PRIRORA.IODevice.Behaviours
{
    /// <summary>
    /// Specifies the protocol with which the raw Nexus iDevice speaks
    /// </summary>
    /// <remarks>
    /// This attribute must be added to any concrete IHostsDevices implementer to guarantee compatibilty with Host Connect.
    /// </remarks>
    [AttributeUsage( AttributeTargets.All, AllowMultiple = true )]
    public class CommunicationsProtocolAttribute : Attribute
    {
        // The title of the driver
        private readonly string m_title;

        /// <summary>
        /// Create a new instance specifying the protocol behavior.
        /// </summary>
        /// <param name="title">The title of the protocol driver.</param>
        public CommunicationsProtocolAttribute( string title )
        {
            // The title is kept as given, including null or empty; AllowMultiple lets one target
            // carry several protocol titles.
            m_title = title;
        }

        /// <summary>
        /// Get the title of the protocol for this driver
        /// </summary>
        public string Title
        {
            get
            {
                // Returns the stored title unchanged; callers must handle null themselves.
                return m_title;
            }
        }
    }
}
