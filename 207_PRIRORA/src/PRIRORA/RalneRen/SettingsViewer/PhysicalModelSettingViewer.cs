using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.RalneRen.SettingsViewer
{
	public class PhysicalModelSettingViewer
	{
		/// <summary>
		/// PhysicalModelSettingViewer for this process.
		/// </summary>
		public static PhysicalModelSettingViewer TheSettingsViewer { get { return s_theSettingsViewer; } }

		/// <summary>
		/// Most recently constructed instance.
		/// </summary>
		private static PhysicalModelSettingViewer s_theSettingsViewer = null;

		/// <summary>
		/// AssigerFunction to get what physical model we're running on
		/// </summary>
		private readonly EnumSettingViewer<PhysicalModel> m_physicalModelAssignerFunction;

		/// <summary>
		/// PhysicalModelSettingViewer constructor.
		/// </summary>
		public PhysicalModelSettingViewer()
		{
			var physicalModelAssignerFunctionId = new NetworkFunctionId(
				"ConsolePhysicalModel",
				AssignerRegularity.System,
				0,
				0,
				AssignerFunctionLocation.PhysicalModel);

			var defaultValue = new EnumValueEventArgs<PhysicalModel>(PhysicalModel.Unknown);
			// Desktop is the default only when not in development mode, not on a console and not
			// pretending to be on one; otherwise the default stays Unknown until the setting
			// arrives.
			if(!(ProcessUtil.IsInDevelopmentMode || ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole))
			{
				defaultValue = new EnumValueEventArgs<PhysicalModel>(PhysicalModel.Desktop);
			}

			m_physicalModelAssignerFunction = new EnumSettingViewer<PhysicalModel>(physicalModelAssignerFunctionId, defaultValue);

			// Each construction replaces the static instance, so TheSettingsViewer returns
			// whichever viewer was built last, or null before any.
			s_theSettingsViewer = this;
		}

		/// <summary>
		/// Viewer for the physical model we're running on.
		/// </summary>
		public EnumSettingViewer<PhysicalModel> CurrentPhysicalModelViewer
		{
			get { return m_physicalModelAssignerFunction; }
		}
	}
}
