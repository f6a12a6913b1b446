using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A list of ints that its function displays (the valid or available indices of a kind);
    /// null until the function has displayed one.
    /// </summary>
    public class IntListViewModel : AssignerControlViewModel
    {
        private List<int> intListDisplayList;

        public List<int> IntListDisplayList
        {
            get { return intListDisplayList; }
            private set
            {
                intListDisplayList = value;
                OnPropertyChanged(nameof(IntListDisplayList));
            }
        }

        /// <summary>
        /// Raised after a displayed list is taken, with the display that carried it.
        /// </summary>
        public event EventHandler<ValueEventArgs> IntListDisplayListChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is IntListValueEventArgs intListArgs)
            {
                IntListDisplayList = intListArgs.IntListValueAsList;
                IntListDisplayListChanged?.Invoke(this, intListArgs);
            }
        }
    }
}
