using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.UIFramework.Assigner
{
    /// <summary>
    /// A list of ints that its function displays together with the regularity the numbers are
    /// regulars of (a RegularityIntListValueEventArgs); NotSet until a function names one.
    /// </summary>
    public class RegularityIntListViewModel : IntListAssignerControlViewModel
    {
        private AssignerRegularity intListRegularity = AssignerRegularity.NotSet;

        public RegularityIntListViewModel()
        {
            IntListChanged += (sender, args) => OnPropertyChanged(nameof(IntListDisplayList));
        }

        /// <summary>The regularity the listed numbers are regulars of.</summary>
        public AssignerRegularity IntListRegularity
        {
            get { return intListRegularity; }
            private set
            {
                if (value == intListRegularity)
                    return;
                intListRegularity = value;
                OnPropertyChanged(nameof(IntListRegularity));
                RegularityChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler RegularityChanged;

        /// <summary>The displayed list: the same list as CurrentValue.</summary>
        public List<int> IntListDisplayList
        {
            get { return CurrentValue; }
        }

        /// <summary>Raised with IntListChanged, when the displayed list changes.</summary>
        public event EventHandler IntListDisplayListChanged
        {
            add { IntListChanged += value; }
            remove { IntListChanged -= value; }
        }

        protected override void HandleDisplay(ValueEventArgs valueEventArgs)
        {
            if (valueEventArgs is RegularityIntListValueEventArgs regularityArgs)
            {
                IntListRegularity = regularityArgs.RepresentedRegularityValue;
            }
            base.HandleDisplay(valueEventArgs);
        }
    }
}
