/*
 * Publishes the serial numbers of the KVM cards the manager currently holds, as a per-console
 * assigner control. Nothing is sent until Prepare has run once. After that, Prepare and each later
 * SendKvmCardList call send a fresh list built from a copy of the cards, with each serial paired
 * with 0.
 */
using PRIRORA.AssignerLib;
using PRIRORA.KvmCard;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace KvmCard {
    internal class KvmCardInformationControl : AssignerControl {
        private bool prepared;

        public KvmCardInformationControl() : base("Kvm Card Information", AssignerRegularity.PerConsole, 0, 0) { }

        public override void Display(ValueEventArgs e) {}

        public override void Prepare(PrepareEventArgs e) {
            prepared = true;
            SendKvmCardList();
        }

        public void SendKvmCardList() {
            if (prepared) {
                var kvmCards = new System.Collections.Generic.List<KvmCardValueEventArgs>();
                foreach (var kvmCard in Singleton<KvmCardManager>.Instance.Cards) {
                    kvmCards.Add(new KvmCardValueEventArgs(kvmCard.Serial, 0));
                }
                Send(new KvmCardListValueEventArgs { KvmCardList = kvmCards });
            }
        }
    }
}
