/*
 * Fixed environment configuration exported through MEF: metering is always reported as disabled
 * and the controller as heavyweight, and neither value depends on any state.
 */
namespace LiveAudioServer
{
    using System.ComponentModel.Composition;
    using PRIRORA.TempestDante.IODevice;

    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class MemoryFactoryConditionInfo : ISpecifiesEnvironmentConfiguration
    {
        public bool MeteringIsEnabled
        {
            get
            {
                return false;
            }
        }

        public bool HeavyweightController
        {
            get
            {
                return true;
            }
        }
    }
}
