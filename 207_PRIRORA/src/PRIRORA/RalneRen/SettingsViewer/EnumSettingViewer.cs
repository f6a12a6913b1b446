/*
 * Reads an enum setting from an assigner function. GetValue reads the inherited Value under
 * m_dataLock and returns its EnumValue when it is an EnumValueEventArgs<TEnum>. When the value is
 * null or of another type, it logs an error and returns default(TEnum).
 */
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;

namespace PRIRORA.RalneRen.SettingsViewer
{
	public class EnumSettingViewer<TEnum> : FunctionViewerControl where TEnum : struct
	{
		public EnumSettingViewer(NetworkFunctionId assignerFunctionId, EnumValueEventArgs<TEnum> defaultValue = null)
            : base(assignerFunctionId, defaultValue)
		{
		}

		public TEnum GetValue()
		{
			// default(TEnum) is the enum's zero value, which callers get in both error cases, so
			// it can't be told apart from a real zero setting.
			var value = default(TEnum);
			lock (m_dataLock)
			{
				var valueArgs = Value;
				if(valueArgs == null)
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EnumSetting has no value for function {0}", m_functionId);
				}
				else if(!(valueArgs is EnumValueEventArgs<TEnum>))
				{
					s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "EnumSetting value is not type {0} for function {1} (it's {2})", typeof(EnumValueEventArgs<TEnum>), m_functionId, valueArgs.GetType());
				}
				else
				{
					value = (valueArgs as EnumValueEventArgs<TEnum>).EnumValue;
				}
			}
			return value;
		}
	}
}
