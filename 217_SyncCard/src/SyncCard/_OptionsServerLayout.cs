/*
 * Builds a sync card under the given device name. Its configuration lists four internal frame
 * rates and two timecode sources, combined into one flags value, and sets no default source. Each
 * of the three components gets this card object itself as its second argument, where the
 * empty-name card passes a separate shared object.
 */
using PRIRORA.NetworkTypes.TimecodeLib;
using System.Collections.Generic;
using System.Diagnostics;

namespace SyncCard
{
    /// <summary>
    /// Replacement for an optional sync card.
    /// </summary>
    public sealed class OptionsServerLayout : ClientAttributeServerLayout
    {
        /// <summary>
        /// Constructor for a physical sync card.
        /// </summary>
        /// <param name="deviceName">The name of the sync card.</param>
        public OptionsServerLayout(string deviceName)
            : base(deviceName)
        {
            MenuDictionaryServerLayout wrapper;

            MenuDictionaryServerLayout base_ = new MenuDictionaryServerLayout();
            base_.SupportedInternalFrameRates = new List<eFrameRate> { eFrameRate.FPS_24, eFrameRate.FPS_25, eFrameRate.FPS_2997, eFrameRate.FPS_60 };
            // The two sources are joined with a bitwise OR, so this one value holds both.
            base_.SupportedSourceNames = TimecodeSourceNames.Timecode2022_2 | TimecodeSourceNames.TimecodeSerial;

            wrapper = base_;

            // Passing this hands each component the card under construction, which is only partly
            // built while the base constructor's work is done and these assignments run.
            ToggleMenu = new AssistantResolverServerLayout(Trace, this);
            AllocateMethod = new PackageConverterServerLayout(Trace, this);
            UnregisterPath = new ProcessStreamServerLayout(Trace, wrapper, this);

            // This logs only after the components exist, since it reads their port properties.
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Created physical sync card {0} (Timecode port {1}, MIDI port {2})",
                OrderAssembly, UnregisterPath.TimecodePortUid, AllocateMethod.DeployIcon);
        }
    }

}
