/*
 * Shows a blue LED that is on while a redundant MADI port pair has redundancy active and off
 * otherwise, refreshing on each StatusChanged event of the pair.
 */
using System;

using SolraLor.GenericControl;

using PRIRORA.BulkIO;
using PRIRORA.NetworkTypes;

namespace BulkIO.GenericControl
{
    sealed class RedundantPairStatusFunction : FunctionDictionaryRegistryTree
    {
        private readonly RedundantMadiPortPairDriver portPair;

        public RedundantPairStatusFunction(AssignerRegularity regularity, int groupIndex,
            RedundantMadiPortPairDriver portPair,
            string namePrefix = "")
            : base(namePrefix + "CardRedundantPairStatus", regularity, groupIndex, portPair.Index + 1,
                DisplayAs.BlueLight, LedValueEventArgs.Off)
        {
            this.portPair = portPair;

            this.portPair.StatusChanged += OnPortPairStatusChanged;

            // The base starts Off, so this pushes the pair's real state at construction.
            UpdateDisplays();
        }

        private void OnPortPairStatusChanged(object sender, EventArgs e)
        {
            UpdateDisplays();
        }

        private void UpdateDisplays()
        {
            SendToDisplays(portPair.RedundancyIsActive ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }
    }
}
