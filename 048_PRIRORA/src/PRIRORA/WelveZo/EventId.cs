/*
 * Numbered codes for events, each paired through System.ComponentModel's DescriptionAttribute with
 * readable text. The underlying type is uint, and the whole enum carries
 * VersionOneDotThreeFeature.
 */
using System.ComponentModel;
using PRIRORA.WelveZo.Annotations;

namespace PRIRORA.WelveZo
{
    [VersionOneDotThreeFeature]
    public enum EventId : uint
    {
        /// <summary>
        /// Numbering starts at 1, so 0 is no member, and the rest count up implicitly:
        /// ConMonStatusErrorTimedOut is 2 and ConMonLocalQueryError is 14. Inserting or reordering
        /// members renumbers every later one.
        /// </summary>
        [Description("unknown event")]
        UnknownEvent = 1,

        [Description("ConMon status error: timed-out")]
        ConMonStatusErrorTimedOut,

        [Description("ConMon status error: no buffers")]
        ConMonStatusErrorNoBufs,

        [Description("ConMon status error: other")]
        ConMonStatusErrorOther,

        [Description("ConMon status retry: timed-out")]
        ConMonStatusRetryTimedOut,

        [Description("ConMon status retry: no buffers")]
        ConMonStatusRetryNoBufs,

        [Description("ConMon status retry: other")]
        ConMonStatusRetryOther,

        [Description("ConMon update sockets error")]
        ConMonUpdateSocketsError,

        [Description("ConMon meter process error")]
        ConMonMeterProcessError,

        [Description("ConMon ConMon process error")]
        ConMonConMonProcessError,

        [Description("ConMon meter status error")]
        ConMonMeterStatusError,

        [Description("ConMon meter control error")]
        ConMonMeterControlError,

        [Description("ConMon meter message error")]
        ConMonMeterMessageError,

        [Description("ConMon local query error")]
        ConMonLocalQueryError
    }
}
