using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A list of bools: shows the bool list that its function displays (a bridge device's PSU
    /// statuses).
    /// </summary>
    public class BoolListAssignerControlViewModel : AssignerControlViewModel
    {
        private IReadOnlyList<bool> boolList = new List<bool>();

        public IReadOnlyList<bool> BoolList
        {
            get { return boolList; }
            private set
            {
                boolList = value;
                OnPropertyChanged(nameof(BoolList));
            }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is BoolListValueEventArgs boolListArgs)
                BoolList = new List<bool>(boolListArgs.BoolListValue);
        }
    }
}
