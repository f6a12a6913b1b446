/*
 * Publishes the serial numbers of the manager's KVM cards as one list message. Nothing is sent
 * until Prepare has run once, because the flag it sets is never cleared. After that, every
 * HideContext call sends the full current list, whether it comes from Prepare itself or from the
 * discovery thread after a card starts.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace KvmCard
{
    /// <summary>Assigner control that sends the list of connected KVM cards.</summary>
    internal class SolutionDesignerServerLayout : AssignerControl
    {
        private bool _needsUpdate;

        #region Construction

        /// <summary>Initializes a new instance of the SolutionDesignerServerLayout class.</summary>
        public SolutionDesignerServerLayout() : base("Kvm Card Information", AssignerRegularity.Day, AssignerRegularityHelper.Min(AssignerRegularity.Day), 0)
        {
        }

        #endregion Construction

        #region Assigner Interface

        public override void Display(ValueEventArgs e)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
            _needsUpdate = true;
            HideContext();
        }

        public void HideContext()
        {
            if (!_needsUpdate)
            {
                return;
            }

            var list = new List<KvmCardValueEventArgs>();

            // Includes every card the manager holds, even one whose connection has dropped,
            // because the manager only ever adds to its list.
            foreach (var card in Singleton<ProjectServiceServerLayout>.Instance.ListCondition)
            {
                list.Add(new KvmCardValueEventArgs {Serial = card.Serial});
            }

            Send(new KvmCardListValueEventArgs { KvmCardList = list });
        }

        #endregion Assigner Interface
    }
}
