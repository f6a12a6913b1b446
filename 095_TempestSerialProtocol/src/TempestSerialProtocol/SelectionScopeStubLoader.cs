/*
 * Ten consecutive ushort constants, 404 through 413, held in a class with no other members.
 */
namespace TempestSerialProtocol
{
	public class SelectionScopeStubLoader
	{
		public const ushort urlList = 404;
		public const ushort cancelInitialized = 405;
		public const ushort parentVersion = 406;
		public const ushort childUrl = 407;
		public const ushort userDataID = 408;
		public const ushort categoryID = 409;
		public const ushort keywordsCount = 410;
		public const ushort queryCache = 411;
		public const ushort containerCollection = 412;

        public const ushort categoryEnabled = 413;
    }
}
