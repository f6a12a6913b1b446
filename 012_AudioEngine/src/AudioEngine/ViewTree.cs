/*
 * Defines fifty-two int constants valued 0 to 51 in declaration order, with no gaps or repeats,
 * and nothing else. The first eight share names and order with SelectionInvoker's fields.
 * nextReason here is 5, unrelated to PluginSettings.nextReason.
 */
namespace AudioEngine
{
	internal class ViewTree
	{
		public const int queryHeader			= 0;
		public const int currentKeywords		= 1;
		public const int firstUserData			= 2;
		public const int timerMap				= 3;
		public const int nodeLength				= 4;
		public const int nextReason				= 5;
		public const int parentQuery			= 6;
		public const int previousOutput			= 7;
		public const int namesSet				= 8;
		public const int outputID				= 9;
		public const int childNode				= 10;
		public const int categoryHeader			= 11;
		public const int lastCancel				= 12;
		public const int generatorToken			= 13;
		public const int childKeywords			= 14;
		public const int previousCategory		= 15;
		public const int lockLength				= 16;
		public const int variableMap			= 17;
		public const int parentReason			= 18;
		public const int addressHeader			= 19;
		public const int lockPosition			= 20;
		public const int previousSyncObject		= 21;
		public const int parentFilter			= 22;
		public const int nextValues				= 23;
		public const int cancelCount			= 24;
		public const int lastNames				= 25;
		public const int captionMap				= 26;
		public const int variableInitialized	= 27;
		public const int namesCount				= 28;
		public const int outputAvailable		= 29;
		public const int optionsInitialized		= 30;
		public const int pathHandle				= 31;
		public const int firstHandler			= 32;
		public const int lockCount				= 33;
		public const int categoryList			= 34;
		public const int query					= 35;
		public const int childNames				= 36;
		public const int childUri				= 37;
		public const int previousQuery			= 38;
		public const int queryMap				= 39;
		public const int wrapperInstance		= 40;
		public const int parentOptions			= 41;
		public const int containerID			= 42;
		public const int namesInstance			= 43;
		public const int sessionInitialized		= 44;
		public const int activeHandler			= 45;
		public const int lineID					= 46;
		public const int reasonCount			= 47;
		public const int category				= 48;
		public const int idInstance				= 49;
		public const int querySet				= 50;
		/// <summary>
		/// Highest value, so the set holds 52 constants, and a constant appended after this one
		/// takes 52 to keep the run unbroken.
		/// </summary>
		public const int firstOutput			= 51;
	}
}
