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
                IntListDisplayListChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IntListDisplayListChanged;

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is IntListValueEventArgs intListArgs)
                IntListDisplayList = intListArgs.IntListValueAsList;
        }
    }
}
