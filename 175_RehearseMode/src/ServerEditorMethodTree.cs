/*
 * Publishes, as a read-only list output named AvailableRecorderNumbers, the recorder numbers that
 * are valid but not in use. The list is recomputed and sent to displays on construction, on each
 * GroupListMethodTree.cancelDisposed event and on each change to the valid numbers.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode.RemoteClientSupport;

namespace RehearseMode
{
    internal sealed class ServerEditorMethodTree : AssignerFunction
    {
        private readonly ValidRecorderNumbersAssignerFunction validRecorderNumbers;
        public ServerEditorMethodTree (ValidRecorderNumbersAssignerFunction validRecorderNumbers)
            : base("AvailableRecorderNumbers", AssignerRegularity.Descriptions, 0, 0, DisplayAs.List, null, InputValidity.NoInput, OutputValidity.OneIntListOutput, DisplayUnits.None, LedColourType.Ro_GRo, true)
        {
            this.validRecorderNumbers = validRecorderNumbers;
            GroupListMethodTree.cancelDisposed += OnDomainRegistrationRequestReceived;
            validRecorderNumbers.NumbersChanged += OnValidNumbersChanged;
            SendAvailableNumbers();
        }

        private void OnDomainRegistrationRequestReceived(object sender, System.EventArgs eventArgs)
        {
            SendAvailableNumbers();
        }

        private void OnValidNumbersChanged(object sender, IntListValueEventArgs e)
        {
            SendAvailableNumbers();
        }


        private void SendAvailableNumbers()
        {
            IEnumerable<int> validNumbers = validRecorderNumbers.Numbers;
            // For example, valid numbers 1, 2, 3, 4 with 2 and 4 in use give 1, 3; Except also
            // drops duplicates and keeps the order of the valid list.
            IEnumerable<int> usedNumbers = GroupListMethodTree.DisconnectBitmap.Select(u => u.RecorderNumber);

            var availableNumbers = validNumbers.Except(usedNumbers).ToList();

            SendToDisplays(new IntListValueEventArgs(availableNumbers));
        }


        /// <summary>
        /// The function declares no input, so incoming values are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }

    }
}
