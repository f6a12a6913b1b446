/*
 * Holds the list of routed bus regulars reported by an assigner control and announces changes both
 * through its own event and through PropertyChanged. Incoming integer lists become lists of
 * RoutedBusRegular, and an unknown output validity resets the list to empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using UIFramework;

namespace PRIRORA.UIFramework.Assigner
{
    // ReSharper disable once InconsistentNaming
    public class RoutedBusRegularListViewModel : AssignerControlViewModel
    {
        private List<RoutedBusRegular> routedBusRegulars;
        public RoutedBusRegularListViewModel()
        {
        }
        public event EventHandler RoutedBusRegularsChanged;
        public List<RoutedBusRegular> RoutedBusRegulars
        {
            get { return routedBusRegulars; }
            set
            {
                // A value counts as unchanged when it is the same reference or holds equal items
                // in the same order. A change between null and a list always counts.
                if (Equals(value, routedBusRegulars) || value != null && routedBusRegulars != null && value.SequenceEqual(routedBusRegulars)) return;
                routedBusRegulars = value;
                OnRoutedBusRegularsChanged();
                OnPropertyChanged("RoutedBusRegulars");
            }
        }
        protected override void HandlePrepare(PrepareEventArgs e)
        {
            // Only the unknown validity state clears the list; the other states leave the current
            // list in place.
            if (e.OutputValid == OutputValidity.OutputValidUnknown)
            {
                RoutedBusRegulars = new List<RoutedBusRegular>();
            }
        }
        protected override void HandleDisplay(ValueEventArgs args)
        {
            // Event args of any other type are ignored, so the list stays as it was.
            var v = args as IntListValueEventArgs;
            if (v != null)
            {
                // Each integer becomes one RoutedBusRegular, and the input order is kept.
                var rbrs = v.IntListValue.Select(j => new RoutedBusRegular(j)).ToList();
                RoutedBusRegulars = rbrs;
            }
        }
        private void OnRoutedBusRegularsChanged()
        {
            RoutedBusRegularsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
