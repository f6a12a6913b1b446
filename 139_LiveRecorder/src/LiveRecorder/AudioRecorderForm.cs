using PRIRORA;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Linq;

namespace LiveRecorder
{
    /// <summary>
    /// Encapsulates a Recorder instance and handles life-cycle management
    /// </summary>
    internal class ManagedRecorder : HardwareObject
    {
        /// <summary>
        /// Guards the recorder field so that Enable, Disable and SetName from different threads see
        /// a single instance.
        /// </summary>
        readonly object syncRoot = new object();

        string name = string.Empty;

        PRIRORA.RehearseMode.Recorder recorder;
        RecorderHostId recorderHostId;


        public ManagedRecorder(RecorderHostId recorderHostId)
        {
            PriroraAssert.Assert(recorderHostId != null, "recorderHostId is null.");
            this.recorderHostId = recorderHostId;
        }


        /// <summary>
        /// Gets the Recorder instance currently managed by this instance.
        /// </summary>
        public PRIRORA.RehearseMode.Recorder Recorder
        {
            get { return recorder; }
            private set { recorder = value; }
        }

        /// <summary>
        /// Creates and starts a Recorder instance if not already enabled.
        /// </summary>
        public void Enable(IProvidesRecorderIO ioProvider)
        {
            PriroraAssert.Assert(ioProvider != null, "ioProvider is null.");

            lock (syncRoot)
            {
                // Repeated calls are ignored while a recorder exists, so at most one recorder is
                // ever held and the first ioProvider stays in use.
                if (Recorder != null)
                    return;

                Recorder = new PRIRORA.RehearseMode.Recorder(ioProvider, recorderHostId);
                Recorder.Name = name;
            }
        }

        /// <summary>
        /// Stops and destroys the current Recorder instance if enabled.
        /// </summary>
        public void Disable()
        {
            lock (syncRoot)
            {
                if (Recorder == null)
                    return;

                // The recorder is disposed before the field is cleared, all under the lock, so
                // Enable cannot start a second recorder while the first is still shutting down.
                Recorder.Dispose();
                Recorder = null;
            }
        }

        /// <summary>
        /// Sets the Recorder name (if managed by this instance).
        /// </summary>
        public void SetName(string name)
        {
            PriroraAssert.Assert(name != null, "name is null.");

            // The name is stored before taking the lock so that a later Enable applies it to a
            // recorder created afterwards.
            this.name = name;

            lock (syncRoot)
            {
                if (Recorder != null)
                    Recorder.Name = this.name;
            }
        }


        /// <summary>
        /// Disable runs only when disposing is true, so a finalizer call leaves the recorder alone;
        /// base.Dispose runs even if Disable throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Free managed resources here.
                    Disable();
                }
            }
            finally
            {
                // Never forget to call the base class dispose method.
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// Presents an audio sub-host and its device IOs to PRIRORA.RehearseMode
    /// </summary>
    internal class RecorderIOProvider : HardwareObject, IProvidesRecorderIO
    {
        readonly DeviceIOCollection deviceIOs;

        readonly PRIRORA.SolraLor.Domains.SubHost audioSubHost;

        public RecorderIOProvider(PRIRORA.SolraLor.Domains.SubHost audioSubHost, DeviceIOCollection deviceIOs)
        {
            // Neither argument is checked for null here, unlike the constructor of
            // ManagedRecorder.
            this.audioSubHost = audioSubHost;
            this.deviceIOs = deviceIOs;
        }


        #region IProvidesRecorderIO Members

        /// <summary>
        /// Gets the AudioSubNet managed by this instance.
        /// </summary>
        PRIRORA.SolraLor.Domains.SubHost IProvidesRecorderIO.AudioSubHost
        {
            get { return audioSubHost; }
        }

        /// <summary>
        /// Gets a collection of the input AudioSubNets currently managed by this instance.
        /// </summary>
        IEnumerable<PRIRORA.SolraLor.Domains.Domain> IProvidesRecorderIO.Inputs
        {
            // The projection is lazy, so each enumeration reflects the collection's contents at
            // that time rather than at the time of the call.
            get { return deviceIOs.Inputs.Select(io => io.NetIO); }
        }

        /// <summary>
        /// Gets a collection of the output AudioSubNets currently managed by this instance.
        /// </summary>
        IEnumerable<PRIRORA.SolraLor.Domains.Domain> IProvidesRecorderIO.Outputs
        {
            get { return deviceIOs.Outputs.Select(io => io.NetIO); }
        }

        /// <summary>
        /// Gets an input AudioSubNet by ID.
        /// </summary>
        PRIRORA.SolraLor.Domains.Domain IProvidesRecorderIO.GetInput(ushort id)
        {
            // An id with no matching input yields null instead of throwing.
            PRIRORA.IODevice.DeviceIO io = deviceIOs.GetInput(id);
            return io == null ? null : io.NetIO;
        }

        /// <summary>
        /// Gets an output AudioSubNet by ID.
        /// </summary>
        PRIRORA.SolraLor.Domains.Domain IProvidesRecorderIO.GetOutput(ushort id)
        {
            // An id with no matching output yields null instead of throwing.
            PRIRORA.IODevice.DeviceIO io = deviceIOs.GetOutput(id);
            return io == null ? null : io.NetIO;
        }

        #endregion
    }

    internal delegate void MadiDeviceSettingsHandler(GenericMadiDeviceSettings settings);
}
