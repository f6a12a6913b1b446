using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.KvmCard;

namespace KvmCard
{
    /// <summary>
    /// Receives the list of fitted cards and hands it to the manager singleton.
    /// </summary>
    internal class KvmCardInformationFunction : AssignerFunction
    {
        public KvmCardInformationFunction()
            : base(
                "Kvm Card Information", AssignerRegularity.PerRequest,
                AssignerRegularityHelper.Min(AssignerRegularity.PerRequest), 0,
                DisplayAs.Unspecified, null, InputValidity.ValidationLimited, OutputValidity.ValidationLimited,
                DisplayUnits.Unspecified, LedColourType.DoNotCare, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // Uses Instance, so the manager singleton must exist before input arrives.
            KvmCardProxyManager.Instance.OnKvmCardInformationInput(e);
        }
    }

    /// <summary>
    /// Output-only function used to send new proxy serials to displays; its input is ignored.
    /// </summary>
    internal class KvmCardProxyInformationFunction : AssignerFunction
    {
        public KvmCardProxyInformationFunction()
            : base(
                "Kvm Card Proxy Information", AssignerRegularity.PerRequest,
                AssignerRegularityHelper.Min(AssignerRegularity.PerRequest), 0,
                DisplayAs.VideoChannel, null, InputValidity.MayNotValidateOrRange, OutputValidity.ValidationLimited,
                DisplayUnits.Unspecified, LedColourType.DoNotCare, true)
        {
        }

        /// <summary>
        /// Deliberately empty: incoming values on this function have no effect.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
