/*
 * Wraps the stored frame-rate enum in a new CFrameRate on each call.
 */
#region Using Directives

#endregion Using Directives

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    #region using Directives

    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.TimecodeLib;

    #endregion using Directives

    /// <summary>
    /// An enum setting for frame rate that defaults to eFrameRate.FPS25.
    /// </summary>
    public class FrameRateSettingViewer : EnumSettingViewer<eFrameRate>
    {
        public FrameRateSettingViewer(NetworkFunctionId assignerFunctionId) : base(assignerFunctionId, EnumValueEventArgs<eFrameRate>.GetEnumValueEventArgs(eFrameRate.FPS25)) { }

	    public CFrameRate GetFrameRate()
	    {
	        // If the value is missing or has the wrong type, GetValue yields default(eFrameRate),
	        // not FPS25, and the wrapper is built from that.
	        return new CFrameRate(GetValue());
	    }
    }
}
