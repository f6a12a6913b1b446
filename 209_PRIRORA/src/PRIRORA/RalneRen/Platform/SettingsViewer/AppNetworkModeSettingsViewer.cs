/*
 * Wraps the per-console "AppNetworkMode" network function in a viewer control and exposes the most
 * recently constructed viewer through a static property. The control's typed value stays null
 * until the function sends a mode.
 */
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
	public class AppNetworkModeSettingsViewer
	{
		public class AppNetworkModeViewerControl : FunctionViewerControl
		{
			public AppNetworkModeViewerControl(NetworkFunctionId assignerFunctionId, ValueEventArgs defaultValue = null) : base(assignerFunctionId, defaultValue)
			{
			}

			/// <summary>
			/// Returns null whenever the current value is absent or is not an
			/// AppNetworkModeValueEventArgs, so callers must check before use.
			/// </summary>
			public AppNetworkModeValueEventArgs ModeDataValue
			{
				get { return Value as AppNetworkModeValueEventArgs; }
			}
		}

		private static AppNetworkModeSettingsViewer theSettingsViewer;
		private readonly AppNetworkModeViewerControl appModeData;

		public AppNetworkModeSettingsViewer(AssignerFunctionLocation funcLocation)
		{
			var funcId = new NetworkFunctionId(
				"AppNetworkMode",
				AssignerRegularity.PerConsole,
				0, 0, funcLocation);

			// No test mode in this version: the mode is unknown until the function sends it.
			appModeData = new AppNetworkModeViewerControl(funcId, null);
			// Each construction overwrites the static, so TheSettingsViewer returns the last
			// viewer built, or null before any.
			theSettingsViewer = this;
		}

		public static AppNetworkModeSettingsViewer TheSettingsViewer
		{
			get { return theSettingsViewer; }
		}

		public AppNetworkModeViewerControl AppModeData
		{
			get { return appModeData; }
		}
	}
}
