/*
 * Declares the callback type used to report live recorder settings.
 */
#region Imports

using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.LiveRecorder
{
	delegate void LiveRecorderSettingsChangedHandler( LiveRecorderSettings settings );
}
