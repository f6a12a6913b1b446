/*
 * Supplies fixed environment settings through MEF: metering is reported as disabled and the
 * controller as heavyweight, with no runtime state.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer {
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class EnvironmentConfigurationSpecifier :
        ISpecifiesEnvironmentConfiguration {
        public bool MeteringIsEnabled { get { return false; } }

        public bool HeavyweightController { get { return true; } }
    }
}
