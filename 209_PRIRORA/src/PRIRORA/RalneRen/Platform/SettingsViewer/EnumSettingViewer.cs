/*
 * A function viewer whose value is an enum, read through GetValue under the base class's data
 * lock. A missing or wrongly typed value does not throw: GetValue traces an error naming the
 * function and returns default(TEnum).
 */
#region Using Directives

#endregion Using Directives

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    #region using Directives

    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.NetworkTypes;

    #endregion using Directives

    public class EnumSettingViewer<TEnum> : FunctionViewerControl where TEnum : struct, System.Enum
    {
        public EnumSettingViewer(NetworkFunctionId assignerFunctionId, EnumValueEventArgs<TEnum> defaultValue = null) : base(assignerFunctionId, defaultValue) { }

        public TEnum GetValue()
        {
            TEnum returnMe = default(TEnum);

            // Holding the lock keeps the null check, the type check and the read on one consistent
            // Value.
            lock (m_dataLock)
            {
                EnumValueEventArgs<TEnum> value = Value as EnumValueEventArgs<TEnum>;

                string prefator = $"EnumSetting value for function {m_functionId}";

                if (Value == null)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} was null", prefator);
                }
                else if (!(Value is EnumValueEventArgs<TEnum>))
                {
                    // Logs the expected and actual types so that a function sending a different
                    // enum type can be spotted in the trace.
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "{0} type should be {1} not {2}", prefator, typeof(EnumValueEventArgs<TEnum>), Value.GetType());
                }
                else
                {
                    returnMe = value.EnumValue;
                }
            }

            return returnMe;
        }
    }
}
