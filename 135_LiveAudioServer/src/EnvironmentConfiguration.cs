/*
 * Exports a fixed environment configuration: metering is disabled, the controller is heavyweight,
 * and SDP browsing is off. Every property returns a constant, so there is no state or call order
 * to respect.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class EnvironmentConfiguration :
        ISpecifiesEnvironmentConfiguration
    {
        public EnvironmentConfiguration()
        {
        }

        public bool
            MeteringIsEnabled
        {
            get
            {
                return false;
            }
        }

        public bool
            HeavyweightController
        {
            get
            {
                return true;
            }
        }

        public bool
            BrowseForSdps
        {
            get
            {
                return false;
            }
        }
    }
}
