/*
 * Declares a callback type that receives changed generic MADI device settings.
 */
using PRIRORA.NetworkTypes.IODevice;

namespace LiveRecorder
{
   internal delegate void GenericMadiSettingsChangedHandler(GenericMadiDeviceSettings settings);
}
