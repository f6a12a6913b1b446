/*
 * Presents a fixed, ordered set of EQ band groups and tracks which one is selected. It offers
 * previous and next navigation and a jump to the group that holds a given band number. Navigation
 * never sets the selection directly: it presses a group's Select control, and SelectedBandGroup
 * changes only when that group raises Selected. Every selection change recomputes the
 * CanSelectPrevious and CanSelectNext flags, which the two commands read for their can-execute
 * state. BandGroups must be assigned before the first selection, because the flag update reads the
 * first and last groups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using AttachedCommandBehavior;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.ViewModel.Effects.EQ
{
    public class BandGroupSelectorViewModel : PRIRORA.UIFramework.ViewModel, ILoadsInAssignerScope
    {
        private BandGroupViewModel _selectedBandGroup;
        private bool _canSelectPreviousGroup;
        private bool _canSelectNextGroup;
        private ReadOnlyCollection<BandGroupViewModel> _bandGroups;
        private ICommand _selectPreviousGroupCommand;
        private ICommand _selectNextGroupCommand;

        public BandGroupSelectorViewModel(IEnumerable<BandGroupViewModel> bandGroups)
        {
            // The input is copied once, so later changes to the source sequence are not seen; a
            // null sequence throws here.
            BandGroups = new ReadOnlyCollection<BandGroupViewModel>(bandGroups.ToArray());
            foreach (var bandGroupViewModel in BandGroups)
            {
                bandGroupViewModel.Selected += BandGroupViewModelSelected;
            }

            // First throws on an empty sequence, so at least one group is required; this
            // assignment already runs the flag update through the setter.
            SelectedBandGroup = BandGroups.First();
            SetupCommands();
            // Makes sure the flags are computed even if the setter skipped its update because the
            // value did not change.
            UpdateCanSelect();
        }

        private void SetupCommands()
        {
            SelectPreviousGroupCommand = new SimpleCommand
                                         {
                                             CanExecuteDelegate = CanExecuteSelectPreviousGroup,
                                             ExecuteDelegate = ExecuteSelectPreviousGroup
                                         };

            SelectNextGroupCommand = new SimpleCommand
                                     {
                                         CanExecuteDelegate = CanExecuteSelectNextGroup,
                                         ExecuteDelegate = ExecuteSelectNextGroup
                                     };
        }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Load(BandGroups);
            // Recomputes the navigation flags after the groups have been loaded into the scope.
            ChangeHasOccurred();
        }

        public ReadOnlyCollection<BandGroupViewModel> BandGroups { get { return _bandGroups; } private set { _bandGroups = value; } }

        public BandGroupViewModel SelectedBandGroup
        {
            get { return _selectedBandGroup; }
            private set
            {
                // Reassigning the current group raises no notification and leaves the flags as
                // they are.
                if (_selectedBandGroup == value)
                {
                    return;
                }
                _selectedBandGroup = value;
                OnPropertyChanged("SelectedBandGroup");
                ChangeHasOccurred();
            }
        }

        public ICommand SelectPreviousGroupCommand { get { return _selectPreviousGroupCommand; } private set { _selectPreviousGroupCommand = value; } }

        public ICommand SelectNextGroupCommand { get { return _selectNextGroupCommand; } private set { _selectNextGroupCommand = value; } }
		

        public bool CanSelectPreviousGroup
        {
            get { return _canSelectPreviousGroup; }
            private set
            {
                if (_canSelectPreviousGroup == value)
                {
                    return;
                }
                _canSelectPreviousGroup = value;
                OnPropertyChanged("CanSelectPreviousGroup");
            }
        }

        public bool CanSelectNextGroup
        {
            get { return _canSelectNextGroup; }
            private set
            {
                if (_canSelectNextGroup == value)
                {
                    return;
                }
                _canSelectNextGroup = value;
                OnPropertyChanged("CanSelectNextGroup");
            }
        }

        public bool SelectPreviousGroup()
        {
            // Targets the group whose Number is one less than the selected group's, e.g. from
            // group 3 to group 2; returns false when nothing is selected or no group has that
            // number.
            return SelectGroupWithOffset(offset => offset - 1);
        }

        public bool SelectNextGroup()
        {
            return SelectGroupWithOffset(offset => offset + 1);
        }

        private void ChangeHasOccurred()
        {
            UpdateCanSelect();
        }

        private void UpdateCanSelect()
        {
            // The flags compare against the first and last groups by position in BandGroups, while
            // navigation looks groups up by Number, so the two agree only when groups are numbered
            // consecutively in collection order; a null selection makes both flags true.
            CanSelectPreviousGroup = SelectedBandGroup != BandGroups.First();
            CanSelectNextGroup = SelectedBandGroup != BandGroups.Last();
        }

        private void BandGroupViewModelSelected(object sender, EventArgs e)
        {
            // A sender that is not a BandGroupViewModel becomes a null selection.
            var bandGroup = sender as BandGroupViewModel;
            SelectedBandGroup = bandGroup;
        }

        private bool SelectGroupWithOffset(Func<int, int> getTargetOffset)
        {
            var selectedBandGroup = SelectedBandGroup;
            if (selectedBandGroup == null)
            {
                return false;
            }
            // The lambda maps the current group's Number to the target Number, and the target is
            // then found by Number, not by index.
            int targetOffset = getTargetOffset(selectedBandGroup.Number);
            var targetGroup = BandGroups.FirstOrDefault(bandGroup => bandGroup.Number == targetOffset);
            if (targetGroup == null)
            {
                return false;
            }
            // Returns true once the press has been issued; SelectedBandGroup updates only if the
            // group then reports Selected.
            SelectGroup(targetGroup);
            return true;
        }

        public bool SelectGroupContainingBandNumber(int bandNumber)
        {
            // Materialized once, so the empty check and the LED check see the same matches.
            BandGroupViewModel[] groupsWithSelectedBand = GetBandGroupsThatContain(bandNumber).ToArray();
            if (groupsWithSelectedBand.Length == 0)
            {
                return false;
            }
			BandGroupViewModel[] arrayGroupWithSelectedBand = groupsWithSelectedBand;
			// If any matching group already shows its LED lit, nothing is pressed and the result
			// is false; e.g. with groups covering bands 1–8 and 9–16, band 10 matches only the
			// second group, which is pressed unless it is already lit.
			bool flag = arrayGroupWithSelectedBand.Any((BandGroupViewModel group) => group.Select.BoolLedState);
            if (flag)
            {
                return false;
            }
            // When band ranges overlap, the earliest matching group in collection order is
            // pressed.
            SelectGroup(groupsWithSelectedBand.First());
            return true;
        }

        private static void SelectGroup(BandGroupViewModel group)
        {
            // Executes the group's press command with no parameter instead of assigning the
            // selection, so the change arrives through the LED state and the Selected event.
            group.Select.ActualPressCommand.Execute(null);
        }

        private IEnumerable<BandGroupViewModel> GetBandGroupsThatContain(int bandNumber)
        {
            // Lazy filter: every enumeration tests each group again.
            return BandGroups.Where(bandGroup => bandGroup.ContainsBandNumber(bandNumber));
        }

        private bool CanExecuteSelectPreviousGroup(object obj)
        {
            // Returns the cached flag, which only UpdateCanSelect refreshes.
            return CanSelectPreviousGroup;
        }

        private void ExecuteSelectPreviousGroup(object obj)
        {
            SelectPreviousGroup();
        }

        private bool CanExecuteSelectNextGroup(object obj)
        {
            return CanSelectNextGroup;
        }

        private void ExecuteSelectNextGroup(object obj)
        {
            SelectNextGroup();
        }
    }
}
