using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;

namespace SyncCard
{
    //Class which takes an incompletely specified array of components and fills in the missing values with defaults
    internal class MidiDeviceSettings : DialogQueue
    {
        /// <summary>
        /// int.MaxValue, used for both the I/O and its single component.
        /// </summary>
        public const int DefaultSessionId = 2147483647;

        public MidiDeviceSettings()
        { }

        //This needs to be an array of VectorDictionaries, since multiple IoFamilyProfiles are specified
        public override VectorDictionary[] UncheckRegistry(IoFamilyProfile profile)
        {
            // One receive I/O with one component named "1", whatever the profile's style.
            var io =
                new Io(profile.Slot, 1, profile.IoStyle,
                       "1", Signals.Rx,
                       DefaultSessionId);
            var component = new Component(io, 1,
                                          "1", Signals.Rx,
                                          DefaultSessionId);

            // Always exactly one entry, which the factory's First() calls rely on.
            return new VectorDictionary[] { new VectorDictionary(io, new[] { component }) };
        }
    }
}
