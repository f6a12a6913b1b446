/*
 * Receive status codes stored as single bytes, from None at 0x00 to SystemFail at 0xff, with gaps
 * between blocks.
 */
namespace SolteRen
{
    public enum RxStatus : byte
    {
        None                    = 0x00,
        Unresolved              = 0x01,
        Resolved                = 0x02,
        ResolveFail             = 0x03,
        SubscribeSelf           = 0x04,
        ResolvedNone            = 0x05,
        /// <summary>
        /// 0x06 has no name, so casting that byte to this enum gives an unnamed value.
        /// </summary>
        Idle                    = 0x07,
        InProgress              = 0x08,
        Dynamic                 = 0x09,
        Static                  = 0x0A,
        /// <summary>
        /// 0x0B to 0x0D are skipped, so Manual follows Static with a gap.
        /// </summary>
        Manual                  = 0x0E,
        NoConnection            = 0x0F,
        ChannelFormat           = 0x10,
        BundleFormat            = 0x11,
        NoRx                    = 0x12,
        RxFail                  = 0x13,
        NoTx                    = 0x14,
        TxFail                  = 0x15,
        QosFailRx               = 0x16,
        QosFailTx               = 0x17,
        TxRejectedAddr          = 0x18,
        InvalidMsg              = 0x19,
        ChannelLatency          = 0x1A,
        ClockDomain             = 0x1B,
        Unsupported             = 0x1C,
        RxLinkDown              = 0x1D,
        TxLinkDown              = 0x1E,
        DynamicProtocol         = 0x1F,
        InvalidChannel          = 0x20,
        TxSchedulerFailure      = 0x21,
        SubscribeSelfPolicy     = 0x22,
        TxNotReady              = 0x23,
        RxNotReady              = 0x24,
        TxFanoutLimitReached    = 0x25,
        TxChannelEncrypted      = 0x26,
        TxResponseUnexpected    = 0x27,
        /// <summary>
        /// Template and configuration codes start a new block at 0x40, leaving 0x28 to 0x3F unnamed
        /// after TxResponseUnexpected.
        /// </summary>
        TemplateMismatchDevice  = 0x40,
        TemplateMismatchFormat  = 0x41,
        TemplateMissingChannel  = 0x42,
        MismatchConfig          = 0x43,
        TemplateFull            = 0x44,
        RxUnsupportedSubMode    = 0x45,
        TxUnsupportedSubMode    = 0x46,
        /// <summary>
        /// 0x60 and 0x61 form one block, followed by 0x70 on its own.
        /// </summary>
        TxAccessControlDenied   = 0x60,
        TxAccessControlPending  = 0x61,
        HdcpNegotiationError    = 0x70,
        /// <summary>
        /// 0xff is the largest byte value, so SystemFail marks the top of the range.
        /// </summary>
        SystemFail              = 0xff,
    }
}
