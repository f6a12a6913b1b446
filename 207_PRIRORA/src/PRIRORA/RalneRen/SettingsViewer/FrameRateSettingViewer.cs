/*
 * Frame-rate viewer defaulting to eFrameRate._1500; GetFrameRate wraps the enum from GetValue in a
 * CFrameRate, including the zero value returned on error.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.RalneRen.SettingsViewer
{
	public class FrameRateSettingViewer : EnumSettingViewer<eFrameRate>
	{
		public FrameRateSettingViewer(NetworkFunctionId assignerFunctionId)
            : base(assignerFunctionId, new EnumValueEventArgs<eFrameRate>(eFrameRate._1500))
		{
		}

		public CFrameRate GetFrameRate()
		{
			return new CFrameRate(GetValue());
		}
	}
}
