/*
 * Declares two singleton monitors, one for GPI input actions and one for MIDI input actions. Each
 * is an ActivatorStackDriveConverter over its action type and adds no members. Their private
 * constructors leave the instance made by Lazy on the first read of Instance as the only one.
 */
using System;
using PRIRORA.TalbeVik.InputActionLib;

namespace IOActionManagement
{
    internal sealed class GpiInputActionMonitor : ActivatorStackDriveConverter<GpiInputAction>
    {
        private GpiInputActionMonitor() : base()
        {
        }

        /// <summary>
        /// The default Lazy mode runs the factory at most once, even when several threads read
        /// Instance together.
        /// </summary>
        private static readonly Lazy<GpiInputActionMonitor> DefaultInstance = new Lazy<GpiInputActionMonitor>(() => new GpiInputActionMonitor());
        public static GpiInputActionMonitor Instance
        {
            get
            {
                return GpiInputActionMonitor.DefaultInstance.Value;
            }
        }
    }

    internal sealed class MidiInputActionMonitor : ActivatorStackDriveConverter<MidiInputAction>
    {
        private MidiInputActionMonitor() : base()
        {
        }

        /// <summary>
        /// Built on the first read of Instance, not at type load.
        /// </summary>
        private static readonly Lazy<MidiInputActionMonitor> DefaultInstance = new Lazy<MidiInputActionMonitor>(() => new MidiInputActionMonitor());
        public static MidiInputActionMonitor Instance
        {
            get
            {
                return MidiInputActionMonitor.DefaultInstance.Value;
            }
        }
    }
}
