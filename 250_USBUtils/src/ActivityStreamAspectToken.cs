/*
 * Holds ten ushort constants numbered consecutively from 404 to 413. The class declares no other
 * members.
 */
namespace USBUtils {
	public class ActivityStreamAspectToken {
		public const ushort queryID = 404;

		public const ushort activeFont = 405;

		public const ushort sessionCache = 406;

		public const ushort uriHandle = 407;

		public const ushort pathCache = 408;

		public const ushort uriCache = 409;

		public const ushort previousHandler = 410;

		public const ushort activePropStore = 411;

		public const ushort session = 412;

		public const ushort cancelList = 413;
	}
}
