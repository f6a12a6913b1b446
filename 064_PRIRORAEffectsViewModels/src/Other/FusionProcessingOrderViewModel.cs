using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Other
{
    /// <summary>
    /// The Fusion's processing order: the order of its stages as the console last showed it, and
    /// a new order sent to the console. Written from its caller (the tablet's Fusion view model).
    /// </summary>
    public class FusionProcessingOrderViewModel : AssignerControlViewModel
    {
        private IReadOnlyList<FusionProcessOrderBlock> _blockOrder = new List<FusionProcessOrderBlock>();

        public IReadOnlyList<FusionProcessOrderBlock> BlockOrder
        {
            get { return _blockOrder; }
            private set
            {
                _blockOrder = value;
                OnPropertyChanged(nameof(BlockOrder));
            }
        }

        public void SendProcessingOrder(IEnumerable<FusionProcessOrderBlock> blocks)
        {
            EventAssignerControl?.Send(new FusionProcessingOrderValueEventArgs(blocks.ToList()));
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is FusionProcessingOrderValueEventArgs order)
            {
                BlockOrder = order.FusionProcessingOrder.ToList();
            }
        }
    }
}
