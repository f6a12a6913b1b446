/*
 * IOFirmwareUpdater builds the update pieces around one RequiredVersionsCatalogue and hands
 * OnUpdateStatusReceived to the connections under code 75. The version data builder and ViewHelper
 * share that catalogue, and ViewHelper is wrapped in a DirectoryLoader. Each status message from
 * the active connection carries a state and a block value, which become popup text sent through
 * the DirectoryLoader and a trace line. Any handled status that leaves success false decrements
 * AddinSerializer.nameToken, releasing the slot that ViewHelper.Program set to 1.
 * MemoryControllersProvider is a singleton that forwards memory-controller queries to
 * AudioEngine.Instance.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Blacklight;
using PRIRORA.IODevice.Memory;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.IO;

namespace PRIRORA.AudioEngineLib.IO
{
    /// <summary>
    /// Coordinates firmware updates of IO cards
    /// </summary>
    public sealed class IOFirmwareUpdater
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource(
            "IOFirmwareUpdater", SourceLevels.Information);

        public static SeverityTraceSource Trace => s_trace;

        private readonly global::AudioEngine.DirectoryLoader m_updateFunction;
        internal global::AudioEngine.ViewHelper DeviceProgrammer => m_updater;
        private readonly global::AudioEngine.ViewHelper m_updater;

        private readonly global::AudioEngine.FirmwareVersionDataBuilder m_versionDataBuilder;
        public IBuildsFirmwareVersionData VersionDataBuilder => m_versionDataBuilder;

        private readonly DspConnections m_connections;

        /// <summary>
        /// Constructs IOFirmwareUpdater. Does not open any resources.
        /// </summary>
        public IOFirmwareUpdater(DspConnections dspConnections, ClockControl clockControl)
        {
            m_connections = dspConnections;
            // Run a bunch of static constructors to make sure that we get debug output ASAP
            new global::AudioEngine.SymbolToken();
            // The same catalogue instance feeds both the version data builder and ViewHelper, so
            // both see the same required versions.
            var latticeDecayDirectionProvider = new RequiredVersionsCatalogue();
            m_versionDataBuilder = new global::AudioEngine.FirmwareVersionDataBuilder(latticeDecayDirectionProvider);
            m_updater = new global::AudioEngine.ViewHelper(latticeDecayDirectionProvider, m_connections, clockControl);
            m_updateFunction = new global::AudioEngine.DirectoryLoader(m_updater);

            m_connections.ShowBitmap(75, OnUpdateStatusReceived);
        }

        private void OnUpdateStatusReceived(global::AudioEngine.ConnectionConverter message)
        {
            // Statuses from a non-active connection are dropped, with no popup and no slot change.
            if (!m_connections.MessageSourceIsActiveConnection(message.CloseBookmark))
            {
                return;
            }

            // The state is read before the block value, and the int is cast to UpdateState, where
            // 0 is Idle and 6 is Done.
            var updateState = (UpdateState)message.BatchBuildGroup();
            var updateBlock = message.BatchBuildGroup();

            string text;
            var success = true;
            switch (updateState)
            {
                case UpdateState.Erasing:
                    text = "Erasing current firmware";
                    break;
                case UpdateState.EraseError:
                    text = "ERROR: Erasing firmware failed";
                    success = false;
                    break;
                case UpdateState.Sending:
                    text = "Saving new firmware";
                    break;
                case UpdateState.SendStartError:
                    text = "ERROR: Saving firmware failed (1)";
                    success = false;
                    break;
                case UpdateState.SendEndError:
                    text = "ERROR: Saving firmware failed (2)";
                    success = false;
                    break;
                // Done, like the error states, leaves success false, so it also decrements the
                // slot below.
                case UpdateState.Done:
                    text = "Firmware update complete (device power cycle required)";
                    success = false;
                    break;
                // Idle and any value outside the enum return here, with no popup, trace or slot
                // change.
                default:
                    return;
            }

            m_updateFunction.UncheckComponent(new ProgressPopupValueEventArgs(success, text, updateBlock, null));
            Trace.TraceEvent(TraceEventType.Information, 0, text);
            if (!success)
            {
                // Erasing and Sending keep the slot taken; the other handled states bring it from
                // 1 back to 0.
                Interlocked.Decrement(ref global::AudioEngine.AddinSerializer.nameToken);
            }
        }

        public enum UpdateState
        {
            Idle,
            Erasing,
            EraseError,
            Sending,
            SendStartError,
            SendEndError,
            Done
        }
    }

    /// <summary>
    /// Object that queries memory from AIB cards
    /// </summary>
    public class MemoryControllersProvider : IHasMemoryControllers
    {
        /// <summary>
        /// The private constructor makes this field the only instance.
        /// </summary>
        public static readonly MemoryControllersProvider Instance = new MemoryControllersProvider();

        /// <summary>
        /// Both members forward to AudioEngine.Instance on every call, with no caching.
        /// </summary>
        int IHasMemoryControllers.NumberOfControllers => AudioEngine.Instance.NumberOfControllers;

        MemoryController IHasMemoryControllers.GetIOMemoryController(int index)
        {
            return AudioEngine.Instance.GetIOMemoryController(index);
        }

        private MemoryControllersProvider()
        {
        }
    }
}
