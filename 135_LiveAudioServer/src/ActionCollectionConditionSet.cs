using System.ComponentModel.Composition;
using PRIRORA.TempestDante.IODevice;

namespace LiveAudioServer
{
    /// <summary>
    /// This is used to specify characteristics of the Dante environment in which the device driving the Dante card is running.
    /// It is used in deciding how to optimize the Dante settings on the card, although it also has an effect on features such
    /// as device metering.
    /// </summary>
    [Export(typeof(ISpecifiesEnvironmentConfiguration))]
    internal sealed class ActionCollectionConditionSet : ISpecifiesEnvironmentConfiguration
    {
        public ActionCollectionConditionSet() { }

        /// <summary>
        /// Fixed environment: device metering off, and this host treated as a heavyweight
        /// controller.
        /// </summary>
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
