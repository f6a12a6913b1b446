/*
 * Adapts a DeviceIOCollection into the IProvidesRecorderIO view a recorder works with. It hands
 * out each IO entry's NetIO domain rather than the entry itself, together with the audio sub-host.
 * Both collaborators are fixed at construction and are only read afterwards.
 */
namespace LiveRecorder
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.IODevice;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.RehearseMode;

    /// <summary>
    /// A class which provides the input list directly to the Recorder.
    /// </summary>
    internal class RecorderIOProvider : HardwareObject, IProvidesRecorderIO
    {
        #region Fields

        private readonly SubHost audioSubHost;
        private readonly DeviceIOCollection deviceIO;

        #endregion

        #region Constructors

        public RecorderIOProvider(SubHost audioSubHost, DeviceIOCollection deviceIO)
        {
            this.audioSubHost = audioSubHost;
            this.deviceIO = deviceIO;
        }

        #endregion

        #region Properties

        SubHost IProvidesRecorderIO.AudioSubHost { get { return audioSubHost; } }

        /// <summary>
        /// Select is deferred, so NetIO is read from each entry only when the result is enumerated,
        /// not when the property is read.
        /// </summary>
        IEnumerable<Domain> IProvidesRecorderIO.Inputs { get { return deviceIO.Inputs.Select(io => io.NetIO); } }

        IEnumerable<Domain> IProvidesRecorderIO.Outputs { get { return deviceIO.Outputs.Select(io => io.NetIO); } }

        #endregion

        #region Methods

        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // When the collection returns null for the index, null is passed through instead of
            // being dereferenced.
            var io = deviceIO.GetInput(index);
            return io == null ? null : io.NetIO;
        }

        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            var io = deviceIO.GetOutput(index);
            return io == null ? null : io.NetIO;
        }

        #endregion
    }
}
