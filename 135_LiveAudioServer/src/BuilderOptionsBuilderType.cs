/*
 * Exports an environment configuration in which metering is always off and the controller is
 * always marked heavyweight.
 */
using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class BuilderOptionsBuilderType : ISpecifiesEnvironmentConfiguration
    {
        public bool MeteringIsEnabled
        {
            get { return false; }
        }

        public bool HeavyweightController
        {
            get { return true; }
        }
    }
}
