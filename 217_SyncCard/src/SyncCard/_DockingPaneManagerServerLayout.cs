/*
 * Builds a sync card with an empty device name and a fixed configuration: four internal frame
 * rates and one timecode source, which is also the default. One LineInfoServerLayout instance is
 * shared by the three components created next, and the port values are logged only after all three
 * are assigned.
 */
using PRIRORA.NetworkTypes.TimecodeLib;
using System.Collections.Generic;
using System.Diagnostics;

namespace SyncCard
{
    /// <summary>
    /// Dummy Sync Card.
    /// </summary>
    public sealed class DockingPaneManagerServerLayout : ClientAttributeServerLayout
    {
        /// <summary>
        /// Creates a dummy sync card.
        /// </summary>
        public DockingPaneManagerServerLayout()
            : base(string.Empty)
        {
            MenuDictionaryServerLayout wrapper = new MenuDictionaryServerLayout();
            // editor and wrapper refer to the same object, so the settings made through editor are
            // the ones ProcessStreamServerLayout receives below.
            MenuDictionaryServerLayout editor = wrapper;
            editor.SupportedInternalFrameRates = new List<eFrameRate> { eFrameRate.FPS_24, eFrameRate.FPS_25, eFrameRate.FPS_2997, eFrameRate.FPS_60 };

            editor.SupportedSourceNames = TimecodeSourceNames.Timecode2022_7;

            editor.DefaultSourceName = TimecodeSourceNames.Timecode2022_7;

            // This single instance goes to all three components, so they all work on the same
            // object.
            LineInfoServerLayout engine = new LineInfoServerLayout();
            ToggleMenu = new AssistantResolverServerLayout(Trace, engine);
            AllocateMethod = new PackageConverterServerLayout(Trace, engine);
            UnregisterPath = new ProcessStreamServerLayout(Trace, wrapper, engine);

            // This must stay after the assignments above because it reads properties of
            // UnregisterPath and AllocateMethod.
            Trace.TraceEvent(TraceEventType.Verbose, 0, "Created dummy sync card (Timecode port {0}, MIDI port {1})",
                UnregisterPath.TimecodePortUid, AllocateMethod.DeployIcon);
        }


    }

}
