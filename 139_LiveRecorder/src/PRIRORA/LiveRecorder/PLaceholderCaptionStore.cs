/*
 * Delegate type for callbacks that receive full or partial live recorder settings.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace PRIRORA.LiveRecorder
{
	internal delegate void NetworkTableDirectoryManager(LiveRecorderSettings settings);
}
