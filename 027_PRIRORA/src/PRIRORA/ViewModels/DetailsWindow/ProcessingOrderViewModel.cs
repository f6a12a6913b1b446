using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModels.DetailsWindow
{
    /// <summary>
    /// A path's processing order display: the order of its processing elements as the console
    /// shows it, and which of them are moved from their default place.
    /// </summary>
    public class ProcessingOrderViewModel : AssignerControlViewModel
    {
        private IReadOnlyList<ProcessingOrderElement> processingOrder = new List<ProcessingOrderElement>();
        private ISet<ProcessingOrderElement> movedElements = new HashSet<ProcessingOrderElement>();

        public IReadOnlyList<ProcessingOrderElement> ProcessingOrder
        {
            get { return processingOrder; }
            private set
            {
                processingOrder = value;
                OnPropertyChanged(nameof(ProcessingOrder));
            }
        }

        public ISet<ProcessingOrderElement> MovedElements
        {
            get { return movedElements; }
            private set
            {
                movedElements = value;
                OnPropertyChanged(nameof(MovedElements));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            var order = valueEventArgs as ProcessingOrderValueEventArgs;
            if (order == null)
                return;
            var display = order as ProcessingOrderDisplayValueEventArgs;
            MovedElements = display != null && display.MovedElements != null
                ? (ISet<ProcessingOrderElement>)display.MovedElements
                : new HashSet<ProcessingOrderElement>();
            ProcessingOrder = order.ProcessingOrder;
        }
    }
}
