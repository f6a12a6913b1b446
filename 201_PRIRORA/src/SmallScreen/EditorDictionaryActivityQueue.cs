/*
 * Fills in the three GroupBuilder build hooks: control groups, function groups and helper
 * functions, each produced by calling private steps of this partial class in a fixed order. The
 * class keeps seven BusPagesFunction and seven NetworkFunctionId fields, plus static numeric and
 * string settings.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace SmallScreen
{
	internal partial class EditorDictionaryActivityQueue : GroupBuilder
	{
		private BusPagesFunction childUri;

		private BusPagesFunction previousQuery;

		private BusPagesFunction queryMap;

		private BusPagesFunction wrapperInstance;

		private BusPagesFunction parentOptions;

		private BusPagesFunction containerID;

		private BusPagesFunction namesInstance;

		private NetworkFunctionId sessionInitialized;

		private NetworkFunctionId activeHandler;

		private NetworkFunctionId lineID;

		private NetworkFunctionId reasonCount;

		private NetworkFunctionId category;

		private NetworkFunctionId idInstance;

		private NetworkFunctionId querySet;

		private static readonly int firstHandler = 12;

		private static readonly int lockCount = 36;

		private static readonly int categoryList = 10;

		private static readonly string query = "MGIndexFormat";

		private static readonly string childNames = "VCAIndexFormat";

		/// <summary>
		/// Runs four control-group steps in sequence, from GeneratePlugin through CopyRegistry.
		/// </summary>
		protected override void BuildControlGroups()
		{
			GeneratePlugin();
			RegisterReference();
			QuoteWindow();
			CopyRegistry();
		}

		/// <summary>
		/// Runs four function-group steps in sequence, from FormatAssembly through DisableFile.
		/// </summary>
		protected override void BuildFunctionGroups()
		{
			FormatAssembly();
			DeleteEmulator();
			FreeProcess();
			DisableFile();
		}

		protected override void BuildHelperFunctions()
		{
			UnregisterConfig();
			ConnectPage();
		}

		/// <summary>
		/// Wraps the ControlGroupId constructor for optional groups, always passing 1 as the third
		/// argument; for example, EnableBitmap(name) passes 0 as the last argument, while
		/// EnableBitmap(name, 3) passes 3.
		/// </summary>
		private ControlGroupId EnableBitmap(string queryHeader, int currentKeywords = 0)
		{
			return new ControlGroupId(queryHeader, AssignerRegularity.Optional, 1, currentKeywords);
		}
	}
}
