/*
 * Defines byte constants numbered 1 to 44, with 7, 8, 9 and 19 left out. The class holds nothing
 * else. Being byte typed, each value can be passed straight to the single byte that
 * TileTxMessage.ReplaceDeployment writes after its leading 0xFF.
 */
namespace USBUtils {
	public class MenuSetAspectToken {
		public const byte queryID = 1;

		public const byte activeFont = 2;

		public const byte sessionCache = 3;

		public const byte uriHandle = 4;

		public const byte pathCache = 5;

		public const byte uriCache = 6;

		public const byte previousHandler = 10;

		public const byte activePropStore = 11;

		public const byte session = 12;

		public const byte cancelList = 13;

		public const byte syncObjectDisposed = 14;

		public const byte queryLength = 15;

		public const byte cancelCount = 16;

		public const byte reasonEnabled = 17;

		public const byte propStoreSet = 18;

		public const byte parentFont = 20;

		public const byte namesDisposed = 21;

		public const byte nameHandle = 22;

		public const byte propStoreLength = 23;

		public const byte firstHandler = 24;

		public const byte currentCaption = 25;

		public const byte categoryLength = 26;

		public const byte dataEnabled = 27;

		public const byte childSession = 28;

		public const byte syncObjectSet = 29;

		public const byte lockMap = 30;

		public const byte logToken = 31;

		public const byte valuesInitialized = 32;

		public const byte reasonInstance = 33;

		public const byte windowAvailable = 34;

		public const byte windowToken = 35;

		public const byte childManager = 36;

		public const byte wrapperInitialized = 37;

		public const byte timerHandle = 38;

		public const byte queryEnabled = 39;

		public const byte urlAvailable = 40;

		public const byte pathID = 41;

		public const byte idHeader = 42;

		public const byte fontID = 43;

		public const byte categoryEnabled = 44;
	}
}
