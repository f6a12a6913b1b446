using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class NodeScopeMethodTree : ISpecifiesEnvironmentConfiguration
    {
        #region ISpecifiesEnvironmentConfiguration Members

        /// <summary>
        /// Indicates whether Dante metering should be performed and processed by the audioServer.
        /// </summary>
        public bool MeteringIsEnabled
        {
            // Always false, so Dante metering is not done by this audio server.
            get { return false; }
        }

        /// <summary>
        /// Indicates whether the audioServer should use its full-featured controller or opt for a
        /// lighter-weight controller for where source lists are controlled elsewhere.
        /// </summary>
        /// <remarks>
        /// A heavyweight controller can track rejected attempts to transfer subscription, whereas 
        /// the lighter-weight controller knows not if an NCD has simply rejected the change in
        /// subscriptions.
        /// </remarks>
        public bool HeavyweightController
        {
            // Always true, so rejected subscription transfers can be tracked.
            get { return true; }
        }

        #endregion
    }
}
