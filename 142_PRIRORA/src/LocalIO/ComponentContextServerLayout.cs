/*
 * Gives one card a clear-attention-LEDs control: it builds the control node, attaches that node to
 * the host card's clear-all net parameter, and registers the node's CloseWindow with the global
 * clear-all-LEDs function.
 */
using PRIRORA.IODevice;
using PRIRORA.IODevice.GenericControl;
using PRIRORA.BulkIO.GenericControl.Functions;
using PRIRORA.NetworkTypes;
using PRIRORA.RouterCard;
using ConnectionType = GenericFunction.ConnectionType;

namespace LocalIO
{
    internal sealed class ComponentContextServerLayout
    {
        private readonly Card041 _hostCard;
        private readonly NodeHelperServerLayout _nodeHelper;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="rc"></param>
        /// <param name="cardNumber"></param>
        public ComponentContextServerLayout(Card041 rc, int cardNumber)
        {
            _hostCard = rc;

            _nodeHelper = new NodeHelperServerLayout("ClearAttentionLeds", AssignerRegularity.IOCardGlobalAttentionLeds, cardNumber, 0);
            // Must follow the assignments above: AttachToNetParameter reads _hostCard and exposes
            // _nodeHelper through SearchPartition.
            AttachToNetParameter();

            // With as, a CloseWindow that is not a ConnectionType is registered as null instead of
            // throwing.
            GlobalClearAllAttentionLedsFunction.Instance.RegisterAttentionLedsClearingFunction(_nodeHelper.CloseWindow as ConnectionType);
        }

        public PRIRORA.SolraLor.Parameters.IControlsParameter<bool> SearchPartition { get { return _nodeHelper; } }

        private void AttachToNetParameter()
        {
            // The direct cast throws if AttentionClearAll is not a GroupEventArgsServerLayout;
            // only a null NetParameter is skipped quietly.
            var nm = ((GroupEventArgsServerLayout)_hostCard.AttentionClearAll).NetParameter;
            if (nm != null)
                nm.Attach(SearchPartition, PRIRORA.SolraLor.Permissions.ControlLevel.Visiting);
        }
    }
}
