/*
 * Declares the callback type that receives changed live recorder settings.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace LiveRecorder
{
    internal delegate void LiveRecorderSettingsChangedHandler(LiveRecorderSettings settings);
}
