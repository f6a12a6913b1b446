/*
 * Internal two-value enum where default numbering makes Internal 0 and External 1.
 */
namespace PRIRORA.AudioEngineLib.IO {
	internal enum DeviceLocation {
		Internal,
		External
	}
}
