namespace LiveRecorder
{
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.IODevice;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.RehearseMode;
    using System;

    /// <summary>
    /// Represents the inputs and outputs of the system for the Live Recorder Device.
    /// </summary>
    internal class LiveRecorderDomains : HardwareObject, IProvidesRecorderIO, IDisposable
    {
        /// <summary>
        /// Holds the Live Recorder sub host on which the inputs and outputs are bound so that when the recorder is first built, it has
        /// a valid sub host context for its inputs and outputs.
        /// </summary>
        private readonly SubHost audioSubHost;
        
        /// <summary>
        /// Holds the input and output collections assigned to this instance.  This member provides the set of
        /// inputs and outputs that are allocated to this Live Recorder provider.
        /// </summary>
        private readonly DeviceIOCollection deviceIO;

        /// <summary>
        /// Initializes a new instance of the <see cref="LiveRecorderDomains"/> class with the <paramref name="audioSubHost"/>
        /// and <paramref name="deviceIO"/> of the owner, as well as the <see cref="HardwareObject"/> base class.
        /// </summary>
        /// <param name="audioSubHost">The AudioSubhost on which all the inputs and outputs of this class are bound.</param>
        /// <param name="deviceIO">The set of available IO given to this instance.</param>
        public LiveRecorderDomains(SubHost audioSubHost, DeviceIOCollection deviceIO)
        {
            // save off the Audio Subhost to which the inputs and outputs are bound.
            this.audioSubHost = audioSubHost;
            // hold the device IO given to this instance.
            this.deviceIO = deviceIO;
        }

        /// <summary>
        /// Gets the sub host to which the inputs and outputs of this Live Recorder device provider are bound.
        /// </summary>
        SubHost IProvidesRecorderIO.AudioSubHost
        {
            // The recorder relies on this sub host being valid from construction, since it is
            // fixed for the life of this instance.
            get { return this.audioSubHost; }
        }

        /// <summary>
        /// Gets the enumerable of IO.Domain instances in this class that are inputs of the Live Recorder.
        /// </summary>
        IEnumerable<Domain> IProvidesRecorderIO.Inputs
        {
            // The query is deferred, so each enumeration reflects the current contents of deviceIO
            // rather than a snapshot taken when the property was read.
            get { return this.deviceIO.Inputs.Select(io => io.NetIO); }
        }

        /// <summary>
        /// Gets the enumerable of IO.Domain instances in this class that are outputs of the Live Recorder.
        /// </summary>
        IEnumerable<Domain> IProvidesRecorderIO.Outputs
        {
            // As with Inputs, the projection is evaluated lazily on each enumeration.
            get { return this.deviceIO.Outputs.Select(io => io.NetIO); }
        }

        /// <summary>
        /// Returns a specific channel for the IoTypes.InputChannel domain or null if the index is out of range.
        /// </summary>
        Domain IProvidesRecorderIO.GetInput(ushort index)
        {
            // An index out of range yields null from the collection, which is passed on as null
            // rather than thrown.
            DeviceIO channel = this.deviceIO.GetInput(index);
            return (channel == null) ? null : channel.NetIO;
        }

        /// <summary>
        /// Returns a specific channel for the IoTypes.OutputChannel domain or null if the index is out of range.
        /// </summary>
        Domain IProvidesRecorderIO.GetOutput(ushort index)
        {
            // Same null-for-out-of-range rule as GetInput, applied to the outputs.
            DeviceIO channel = this.deviceIO.GetOutput(index);
            return (channel == null) ? null : channel.NetIO;
        }
    }
}
