using System;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.DisplayUtils;

namespace	GraphicsAssigner
{
    /// <summary>
    /// BankSwap controls the Swap tile.
    /// This class controls the Swap and Swap-All functions.
    /// </summary>
    public class ResourceInvoker
    {
        private readonly PathOptions m_bank;
        private readonly EventTriggerSwitchAssignerFunction m_swap;
        private readonly MenuList swapAllTiles;

        private readonly SwapMetaData m_swapData;

        /// <summary>
        /// Every instance registers here and none is removed, so Swap-All reaches all tiles ever
        /// built.
        /// </summary>
        private static readonly List<ResourceInvoker> s_instances = new List<ResourceInvoker>();

        /// <summary>
        /// Construct the SwapBank
        /// </summary>
        /// <param name="bank">The Bank object</param>
        /// <param name="bankIndex">The index of this Bank drive (tile) on the MCS</param>
        /// <param name="swapData">The swap settings</param>
        public ResourceInvoker(PathOptions bank, int bankIndex, ref SwapMetaData swapData)
        {
            m_bank = bank;
            s_instances.Add(this);// Self Register

            // SwapMetaData is taken by ref but copied into the field, so later changes here are
            // not seen by the caller's copy if it is a struct.
            m_swapData = swapData;
            m_swap = new EventTriggerSwitchAssignerFunction("CallSwapBank", 
                AssignerRegularity.GpoBoxMisc, 
                bankIndex,
                0, new string[] { "SWAP" },
                new Action(OnFollowSelect),
                onIcon: null,
                offIcon: null,
                flashIcon: LedStatus.Off);

            swapAllTiles = new MenuList("CallSwapAllTiles", AssignerRegularity.GpoBoxMisc, bankIndex, 0);
            swapAllTiles.Extract = new Action(OnFollowSelectOtherTiles);

            // Starts invalid with icons off until a swap target is set through ToggleDevice.
            SaveStub(false);
        }

        private static readonly LedValueEventArgs s_flashLed = new LedValueEventArgs(LedStatus.FlashSlow, LedColourType.Red);
        private static readonly LedValueEventArgs s_swappedLed = new LedValueEventArgs(LedStatus.On, LedColourType.Red);
        private static readonly LedValueEventArgs s_offLed = new LedValueEventArgs(LedStatus.Off);

        /// <summary>
        /// Select button on THIS BankSwap changed its selected status
        /// </summary>
        private void OnFollowSelect()
        {
            // Toggles: swapped goes back to the original bank and unswapped goes to the swapped
            // bank.
            SetResourceValue(!ClearPlugin);
        }

        /// <summary>
        /// Select button for all BankSwaps changed its selected status
        /// </summary>
        private void OnFollowSelectOtherTiles()
        {
            // Toggle this tile
            OnFollowSelect();

            // Update all other instances of this class
            foreach (ResourceInvoker ourClass in s_instances)
            {
                // Runs after this tile has toggled, so every instance, this one included, takes
                // this tile's new state; for this tile that is no change.
                ourClass.SetResourceValue(ClearPlugin);
            }
        }

        /// <summary>
        /// Turn OFF the swap settings.
        /// To be called when the parent/bank is prepared or disconnected from the MCS
        /// </summary>
        public void ShowDevice()
        {
            m_swapData.SwappedLayerId = null;
            m_swapData.SwappedBankIndex = -1;

            SaveStub(false);
        }

        /// <summary>
        /// Is the Swap bank tile actually active for real
        /// </summary>
        public void SaveStub(bool enable)
        {
            if (enable)
            {
                // Validity needs a swap target layer; with none, both functions stay disabled even
                // when enabled.
                bool isValid = !string.IsNullOrEmpty(m_swapData.SwappedLayerId);
                m_swap.SetValidity(isValid);
                swapAllTiles.SetValidity(isValid);
            }
            else
            {
                m_swap.SetValidity(false);
                swapAllTiles.SetValidity(false);
            }

            UpdateIcon();
        }

        /// <summary>
        /// Update the on screen icons
        /// </summary>
        private void UpdateIcon()
        {
            m_swap.SendToDisplays(m_swapData.IsSwapped ? s_swappedLed : s_offLed);
            swapAllTiles.SendToDisplays(m_swapData.IsSwapped ? s_swappedLed : s_offLed);
        }

        /// <summary>
        /// Set this BankSwap to the value given.
        /// </summary>
        /// <param name="value">The new value</param>
        private void SetResourceValue(bool value)
        {
            // Returning on an unchanged value avoids re-sending the same bank to the layer.
            if (value == m_swapData.IsSwapped)
            {
                return;	// No change
            }

            m_swapData.IsSwapped = value;

            UpdateIcon();

            string layerId = m_swapData.IsSwapped ? m_swapData.SwappedLayerId : m_swapData.OriginalLayerId;
            int bankIndex = m_swapData.IsSwapped ? m_swapData.SwappedBankIndex : m_swapData.OriginalBankIndex;
            // With an empty layer id only the flag and icon change; the bank backing is left as it
            // is.
            if (!string.IsNullOrEmpty(layerId))
            {
                // There is a corresponding Layer so change the backing
                m_bank.JoinSymbol(layerId, bankIndex);
            }
        }

        /// <summary>
        /// Is this function the one selected
        /// </summary>
        public bool ClearPlugin
        {
            get { return m_swapData.IsSwapped; }
            set
            {
                // Unlike SetResourceValue, this only changes the flag and icon and does not
                // rebank.
                m_swapData.IsSwapped = value;
                UpdateIcon();
            }
        }

        /// <summary>
        /// New attached Layer (THIS BankSwap)
        /// </summary>
        public void QuoteStub()
        {
            UpdateIcon();
        }

        /// <summary>
        /// Is this bank with the given Id the Switched bank
        /// </summary>
        /// <param name="layerId">The Layer Id</param>
        /// <param name="bankIndex"> The Bank Index</param>
        /// <returns>True if the IDs match</returns>
        public bool ExtractTextFile(string layerId, int bankIndex)
        {
            // Both the index and the layer id must match; a null layer id matches only a null
            // argument.
            if ((m_swapData.SwappedBankIndex != bankIndex) || (m_swapData.SwappedLayerId != layerId))
            {
                // Not the switched bank
                return false;
            }

            return true;
        }

        /// <summary>
        /// Update the original bank details
        /// </summary>
        /// <param name="layerId">The Layer Id</param>
        /// <param name="bankIndex">The Bank Index</param>
        public void SelectIcon(string layerId, int bankIndex)
        {
            m_swapData.OriginalLayerId = layerId;
            m_swapData.OriginalBankIndex = bankIndex;

            UpdateIcon();
        }

        /// <summary>
        /// Update the swapped bank
        /// </summary>
        /// <param name="layerId">The Layer Id</param>
        /// <param name="bankIndex">The Bank Index</param>
        public void ShowDatabase(string layerId, int bankIndex)
        {
            m_swapData.SwappedLayerId = layerId;
            m_swapData.SwappedBankIndex = bankIndex;

            UpdateIcon();
        }

        /// <summary>
        /// Turn the swap on with the given target
        /// </summary>
        /// <param name="layerId">The layer</param>
        /// <param name="bankIndex">The bank</param>
        public void ToggleDevice(string layerId, int bankIndex)
        {
            ShowDatabase(layerId, bankIndex);

            SaveStub(true);

            // Cleared so the next swap press sees a change and actually switches to the new
            // target; the flashing Led marks a target that is armed but not yet swapped.
            m_swapData.IsSwapped = false;	// Set it off to allow for SetSwap to turn it on and send it the MCS
            m_swap.SendToDisplays(s_flashLed);
        }
    }
}
