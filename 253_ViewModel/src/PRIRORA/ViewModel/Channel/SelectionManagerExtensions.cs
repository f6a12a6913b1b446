/*
 * Extension methods that add range selection across a selection manager's banks of strips.
 * ConfigureManagedStrips points every strip back at the manager. PerformManagedSelection then does
 * one of two things: it toggles a single strip and records it as the last one selected, or it sets
 * every strip between the last strip and the new one to the last strip's current state.
 */
using PRIRORA.UIFramework.Assigner;
using System;
using System.Linq;
using System.Windows.Input;



namespace PRIRORA.ViewModel.Channel
{
    public static class SelectionManagerExtensions
    {
        #region Private Helpers

        /// <summary>
        /// With no explicit state, the strip's select switch is pressed once. With one, it is
        /// pressed only when the current LED state differs, so a strip already in the wanted state
        /// is left alone. A null strip does nothing.
        /// </summary>
        private static void SetSwitch(ISelectionStrip stripToSwitch, bool? explicitSwitchState = null)
        {
            if (stripToSwitch == null)
            {
                return;
            }

            if (explicitSwitchState == null ||
                explicitSwitchState.Value != stripToSwitch.SelectSwitch.BoolLedState)
            {
                stripToSwitch.SelectSwitch.SendPress();
            }
        }

        /// <summary>
        /// Range mode needs a previous strip that differs from the new one, plus either touches on
        /// the previous strip or Shift held at the moment of the call, read from the WPF keyboard
        /// state.
        /// </summary>
        private static bool ShouldDoManagedSelection(ISelectionStrip newlySelectedStrip, ISelectionStrip lastSelectedStrip)
        {
            return lastSelectedStrip != null && lastSelectedStrip != newlySelectedStrip && 
                (lastSelectedStrip.HasTouches || (System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
        }
        #endregion

        public static void ConfigureManagedStrips(this ISelectionManager manager)
        {
            foreach (var selectionStrip in manager.Banks.SelectMany(x => x.Strips))
            {
                selectionStrip.SelectionManager = manager;
            }
        }

        private static void SelectRange(this ISelectionManager manager, ISelectionStrip firstStrip, ISelectionStrip lastStrip)
        {
            // The anchor's LED state is copied to every strip in the range, including the anchor
            // itself and the newly pressed strip.
            bool newSwitchState = firstStrip.SelectSwitch.BoolLedState;
            var banks = manager.Banks.ToList();
            var firstBank = banks.FirstOrDefault((x) => x.Strips.Contains(firstStrip));
            var lastBank = banks.FirstOrDefault((x) => x.Strips.Contains(lastStrip));

            if (firstBank == null || lastBank == null)
            {
                return;
            }

            var firstBankIndex = banks.IndexOf(firstBank);
            var lastBankIndex = banks.IndexOf(lastBank);
            var stripIndexInFirstBank = firstBank.Strips.ToList().IndexOf(firstStrip);
            var stripIndexInLastBank = lastBank.Strips.ToList().IndexOf(lastStrip);

            int bankIndexStart = Math.Min(firstBankIndex, lastBankIndex);
            int bankIndexEnd = Math.Max(firstBankIndex, lastBankIndex);
            int stripIndexStart = Math.Min(stripIndexInFirstBank, stripIndexInLastBank);
            int stripIndexEnd = Math.Max(stripIndexInFirstBank, stripIndexInLastBank);

            //We need to do the selection bottom up if the banks are reversed.
            if (bankIndexStart != bankIndexEnd)
            {
                // Across banks, the start index must come from the lower-numbered bank and the end
                // index from the higher one. Example with 8-strip banks, the anchor at bank 2
                // strip 2 and the new strip at bank 0 strip 5: the start is 5 and the end is 2, so
                // bank 0 covers strips 5 to 7, bank 1 covers 0 to 7 and bank 2 covers 0 to 2.
                stripIndexStart = bankIndexStart == firstBankIndex ? stripIndexInFirstBank : stripIndexInLastBank;
                stripIndexEnd = bankIndexEnd == lastBankIndex ? stripIndexInLastBank : stripIndexInFirstBank;
            }

            for (int bankIndex = bankIndexStart; bankIndex <= bankIndexEnd; ++bankIndex)
            {
                var bank = banks.ElementAt(bankIndex);

                var localStripStart = bankIndex == bankIndexStart ? stripIndexStart : 0;
                var localStripEnd = bankIndex == bankIndexEnd ? stripIndexEnd : bank.Strips.Count() - 1;

                var localStartMin = Math.Min(localStripStart, localStripEnd);
                var localStartMax = Math.Max(localStripStart, localStripEnd);

                for (int i = localStartMin; i <= localStartMax; ++i)
                {                    
                    SetSwitch(bank.Strips.ElementAt(i), newSwitchState);
                }
            }
        }

        public static void PerformManagedSelection(this ISelectionManager manager, ISelectionStrip selectedStrip)
        {
            if (selectedStrip == null)
            {
                return;
            }

            if (ShouldDoManagedSelection(selectedStrip, manager.LastSelectedStrip))
            {
                manager.SelectRange(manager.LastSelectedStrip, selectedStrip);
            }
            else
            {
                // Only this branch updates LastSelectedStrip. After a range selection the anchor
                // stays the same, so a later range again starts from that strip.
                manager.LastSelectedStrip = selectedStrip;
                SetSwitch(selectedStrip);
            }
        }
    }
}
