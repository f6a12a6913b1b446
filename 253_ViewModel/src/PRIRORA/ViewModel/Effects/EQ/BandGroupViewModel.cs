/*
 * Represents one numbered group of EQ bands, holding the bands, a split of them into two halves,
 * and a Select LED switch control. When the switch's LED state turns on, the group raises
 * Selected, which is how a selector learns that this group became active. Loading into an assigner
 * scope binds the switch to a control named after the group number.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.EQ
{
    public class BandGroupViewModel : PRIRORA.UIFramework.ViewModel, ILoadsInAssignerScope
    {
        private readonly int _number;
        private readonly ReadOnlyCollection<BandViewModel> _bands;
        private readonly ReadOnlyCollection<BandViewModel> _firstHalfOfBands;
        private readonly ReadOnlyCollection<BandViewModel> _secondHalfOfBands;
        private LedSwitchAssignerControlViewModel _select;
        private EventHandler _selected;

        public BandGroupViewModel(int groupNumber, IEnumerable<BandViewModel> eqBands)
        {
            _number = groupNumber;
            // Copied once; the order given here decides the first and last band numbers and the
            // two halves.
            _bands = new ReadOnlyCollection<BandViewModel>(eqBands.ToArray());

            // Integer division: 8 bands split 4 and 4, but with 7 bands splitIndex is 3, the
            // second half takes indices 3 to 5, and the band at index 6 is in neither half.
            var splitIndex = _bands.Count / 2;
            _firstHalfOfBands = new ReadOnlyCollection<BandViewModel>(_bands.Take(splitIndex).ToArray());
            _secondHalfOfBands = new ReadOnlyCollection<BandViewModel>(_bands.Skip(splitIndex).Take(splitIndex).ToArray());


            // Select is registered as a child and then observed for LED state changes.
            AddChildren(Select = new LedSwitchAssignerControlViewModel());
            Select.PropertyChanged += SelectPropertyChanged;
        }

        public int Number { get { return _number; } }
        /// <summary>
        /// Throws when the group has no bands.
        /// </summary>
        public int FirstBandNumber { get { return _bands[0].Number; } }
        public int LastBandNumber { get { return _bands[_bands.Count - 1].Number; } }
        public ReadOnlyCollection<BandViewModel> Bands { get { return _bands; } }
        public ReadOnlyCollection<BandViewModel> FirstHalfOfBands { get { return _firstHalfOfBands; } }
        public ReadOnlyCollection<BandViewModel> SecondHalfOfBands { get { return _secondHalfOfBands; } }

        public LedSwitchAssignerControlViewModel Select { get { return _select; } private set { _select = value; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            // For group 2 the control name is "Group2Select".
            Select.BuildAssignerControl(assignerScope, string.Format("Group{0}Select", Number));
        }

        public bool ContainsBandNumber(int bandNumber)
        {
            // Inclusive range between the first and last band numbers: with bands 9 to 16, 16 is
            // contained and 17 is not, and any number in between counts even if no band has it.
            return bandNumber >= FirstBandNumber && bandNumber <= LastBandNumber;
        }

        private void SelectPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only LED state changes matter, and only a change to lit raises Selected; turning off
            // is ignored.
            if (e.PropertyName != "BoolLedState")
            {
                return;
            }
            if (Select.BoolLedState)
            {
                BroadcastSelected();
            }
        }


        public event EventHandler Selected
        {
            add
            {
                EventHandler original = _selected;
                EventHandler current;
                // Lock-free add: it retries until the combined delegate replaces the exact value
                // that was read, so concurrent subscriptions are not lost.
                do
                {
                    current = original;
                    original = Interlocked.CompareExchange(ref _selected, (EventHandler)Delegate.Combine(current, value), current);
                } while (original != current);
            }
            remove
            {
                EventHandler original = _selected;
                EventHandler current;
                do
                {
                    current = original;
                    original = Interlocked.CompareExchange(ref _selected, (EventHandler)Delegate.Remove(current, value), current);
                } while (original != current);
            }
        }

        private void BroadcastSelected()
        {
            // Copied to a local so a concurrent removal cannot empty the field between the null
            // check and the call.
            var handler = _selected;
            if (handler != null) handler(this, EventArgs.Empty);
        }
    }
}
