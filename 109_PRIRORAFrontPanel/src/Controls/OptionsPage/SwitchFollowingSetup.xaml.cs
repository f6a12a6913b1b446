/*
 * Code-behind for a matrix editor of following states. Checking an editing box on a row entry or a
 * column header selects that input or output, and the set, toggle and clear buttons then write to
 * every valid, in-use state in the selected rows and columns. The checked boxes are kept in one
 * locked list, and EditableStates combines them with the view model's DataMatrix. Each change to
 * edit mode, the checked boxes or the data ends in RefreshEditingFacilities, which re-enables the
 * three action buttons or, when edit mode is off, unchecks every box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using PRIRORA.DisplayUtils.DataProjection;
using PRIRORA.NetworkTypes;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;
using PRIRORA.ViewModel.SwitchFollowing;
using PRIRORA.WpfCustomControls;
using PriroraButton = PRIRORA.WpfCustomControls.PriroraButton;
using PriroraCheckBox = PRIRORA.WpfCustomControls.PriroraCheckBox;

namespace PRIRORA.FrontPanel.Controls.OptionsPage
{
    /// <summary>
    /// Interaction logic for SwitchFollowingSetup.xaml
    /// </summary>
    public partial class SwitchFollowingSetup : UserControl
    {
        public SwitchFollowingSetup()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Null when the DataContext is not the live SwitchFollowingSetup view model, in which case
        /// EditableStates yields nothing.
        /// </summary>
        private DataMatrix DataMatrix => (DataContext as PRIRORA.SetupMenu.ViewModels.Live.SwitchFollowingSetup)?.DataMatrix;

        /// <summary>
        /// Editing boxes that are currently checked; every read and write takes a lock on this
        /// list.
        /// </summary>
        private readonly List<ToggleButton> m_checkedEditingButtons = new List<ToggleButton>();

        private object[] EditingData
        {
            get
            {
                lock (m_checkedEditingButtons)
                {
                    // Buttons with a null DataContext are dropped, and the array is a snapshot so
                    // callers can work outside the lock.
                    return m_checkedEditingButtons.Select(editButton => editButton.DataContext).WhereNotNull().ToArray();
                }
            }
        }

        private IEnumerable<FollowingStateViewModel> EditableStates
        {
            get
            {
                var selectedData = DataMatrix;
                if (selectedData == null)
                {
                    yield break;
                }

                var editingData = EditingData;
                if (editingData.Length == 0)
                {
                    yield break;
                }

                var inputs = editingData.OfType<AxisEntry>();
                // Row boxes carry their AxisEntry directly, while column boxes carry a
                // GridViewColumn whose Header holds the output AxisEntry.
                var outputsColumns = editingData.OfType<GridViewColumn>().Select(column => column.Header).OfType<AxisEntry>();

                var matrixValues = Enumerables.Flatten<object>(new IEnumerable<object>[]
                {
                    selectedData.SelectDataInRows(inputs), // rows are inputs
                    selectedData.SelectDataInColumns(outputsColumns) // columns are outputs
                });

                // A state that lies in both a selected row and a selected column appears twice in
                // the flattened data, so Distinct stops it from being flipped twice, which would
                // undo a toggle.
                foreach (var state in ((IEnumerable)matrixValues).OfType<FollowingStateViewModel>().Distinct().Where(state => state.Value.InputValidity == InputValidity.ValidAndInUse))
                {
                    yield return state;
                }
            }
        }

        private void AlterEditableStates(Action<FollowingStateViewModel> alterState)
        {
            foreach (var state in EditableStates)
            {
                alterState(state);
            }

            // Refreshing after writing keeps the buttons in step with the new values; for example,
            // after Set All the Set All button disables because no state is false any more.
            RefreshEditingFacilities();
        }

        private void RefreshEditingFacilities()
        {
            if (!EditButton.Checked)
            {
                UncheckAllEditingButtons();
                return; // the rest of this method does the enabling of buttons, which cant be enabled when the editing toggle isnt enabled
            }

            // The states are materialised once because the three checks below would otherwise
            // re-run the lazy query. With values [true, false] all three buttons enable, and with
            // no states all three disable.
            var editableStatesArray = EditableStates.ToArray();
            this.EditSetAllButton.IsEnabled = editableStatesArray.Any(s => !s.Value.Value);
            this.EditToggleButton.IsEnabled = editableStatesArray.Length != 0;
            this.EditClearAllButton.IsEnabled = editableStatesArray.Any(s => s.Value.Value);
        }

        private void UncheckAllEditingButtons()
        {
            lock (m_checkedEditingButtons)
            {
                // Iterates over a copy because setting IsChecked raises Unchecked, and a handler
                // that removes from this list during the loop would break the enumeration.
                foreach (var editButton in m_checkedEditingButtons.ToArray())
                {
                    editButton.IsChecked = false;
                }
                m_checkedEditingButtons.Clear();
            }
        }

        private void EditButton_OnClick(object sender, RoutedEventArgs e)
        {
            // The edit mode flag is flipped by hand, and turning it off makes the refresh clear
            // every editing selection.
            EditButton.Checked = !EditButton.Checked;
            RefreshEditingFacilities();
        }

        private void EditingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as PriroraCheckBox;

            lock (m_checkedEditingButtons)
            {
                m_checkedEditingButtons.Add(checkBox);
            }
            RefreshEditingFacilities();
        }

        private void EditingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as PriroraCheckBox;

            lock (m_checkedEditingButtons)
            {
                m_checkedEditingButtons.Remove(checkBox);
            }
            RefreshEditingFacilities();
        }

        private void SetAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            AlterEditableStates(state => state.Value.Value = true);
        }

        private void ToggleButton_OnClick(object sender, RoutedEventArgs e)
        {
            AlterEditableStates(state => state.Value.Value = !state.Value.Value);
        }

        private void ClearAllButton_OnClick(object sender, RoutedEventArgs e)
        {
            AlterEditableStates(state => state.Value.Value = false);
        }

        private void DataCheckBox_OnChecked(object sender, RoutedEventArgs e)
        {
            RefreshEditingFacilities();
        }

        private void DataCheckBox_OnUnchecked(object sender, RoutedEventArgs e)
        {
            RefreshEditingFacilities();
        }

        private void EventSetter_OnHandler(object sender, TouchEventArgs e)
        {
            // Touch input is swallowed when running on a console or pretending to be on one.
            if (ProcessUtil.IsOnAConsole || ProcessUtil.PretendOnAConsole)
            {
                e.Handled = true;
            }
        }
    }
}
