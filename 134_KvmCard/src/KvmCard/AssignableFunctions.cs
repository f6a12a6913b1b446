/*
 * Defines two per-console assigner functions. The first forwards incoming KVM card information to
 * the proxy manager singleton. The second has an empty input handler, and the manager keeps its
 * instance to send lists of newly created proxies out to displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.KvmCard;

namespace KvmCard
{
    internal class KvmCardInformationFunction : AssignerFunction
    {
        public KvmCardInformationFunction()
            : base(
                "Kvm Card Information", AssignerRegularity.PerConsole,
                0, 0,
                DisplayAs.DisplayAsUnknown, null, InputValidity.InputValid, OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            // Every input goes to the manager, which ignores any argument that is not a card list.
            KvmCardProxyManager.Instance.OnKvmCardInformationInput(e);
        }
    }

    internal class KvmCardProxyInformationFunction : AssignerFunction
    {
        public KvmCardProxyInformationFunction()
            : base(
                "Kvm Card Proxy Information", AssignerRegularity.PerConsole,
                0, 0,
                DisplayAs.DisplayAsUnknown, null, InputValidity.InputInvalid, OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Input is marked invalid in this function's base arguments, and this empty override
        /// discards anything that arrives.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
