/*
 * Converts the stored SampleRate enum to a numeric rate through SampleRateHelper and derives the
 * period as the reciprocal of that rate.
 */
#region Using Directives

#endregion Using Directives

namespace PRIRORA.RalneRen.Platform.SettingsViewer
{
    #region using Directives

    using PRIRORA.NetworkTypes;

    #endregion using Directives

    /// <summary>
    /// An enum setting for sample rate that defaults to SampleRate.Rate48000.
    /// </summary>
    public class SampleRateSettingViewer : EnumSettingViewer<SampleRate>
    {
        public SampleRateSettingViewer(NetworkFunctionId assignerFunctionId) : base(assignerFunctionId, EnumValueEventArgs<SampleRate>.GetEnumValueEventArgs(SampleRate.Rate48000)) { }

        public double GetRate()
        {
            return SampleRateHelper.Rate(GetValue());
        }

        public double GetPeriod()
        {
            // If Rate returns 48000.0, the period is about 2.083e-5; the 1 is promoted to double,
            // so no integer division happens.
            return 1 / GetRate();
        }
    }
}
