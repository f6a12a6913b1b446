using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Class to enable the console generic link to view and set hardware IP addresses in the audio engine.
    /// </summary>
    sealed class CommandConverter : DisableableAssignerFunction
    {
        /// <summary>
        /// Which engine of the redundant pair this control addresses; fixed for the life of the
        /// control.
        /// </summary>
        readonly RedundancyRank redundancyRank;
        /// <summary>
        /// Selects which of the two network addresses this control reads and writes; any other rank
        /// makes Input and ChangeStore do nothing.
        /// </summary>
        readonly NetworkRank networkRank;

        public CommandConverter(string name, AssignerRegularity id, int min, int max, string legends, RedundancyRank redundancyRank, NetworkRank networkRank)
                    : base(name, id, min, max, DisplayAs.DisplayAsString,
                            new TextValueEventArgs(legends),
                            InputValidity.InputValid,
                            OutputValidity.OutputValid,
                            DisplayUnits.DisplayUnitsUnknown,
                            LedColourType.NotSet)
        {
            this.redundancyRank = redundancyRank;
            this.networkRank = networkRank;
        }

        /// <summary>
        /// Set a new IP address in the audio engine
        /// </summary>
        /// <param name="e">TxtValue</param>
        protected override void Input(ValueEventArgs e)
        {
            TextValueEventArgs tvea = e as TextValueEventArgs;
            if (tvea != null)
            {
                // Only the slot for this control's network gets the new text; the other slot is
                // passed as null.
                switch (networkRank)
                {
                    case NetworkRank.Primary:
                        PRIRORA.AudioEngineLib.AudioEngine.Instance.SetIpAddrStrings(redundancyRank, tvea.TxtValue, null);
                        break;
                    case NetworkRank.Secondary:
                        PRIRORA.AudioEngineLib.AudioEngine.Instance.SetIpAddrStrings(redundancyRank, null, tvea.TxtValue);
                        break;
                }
            }
        }

        /// <summary>
        /// Update the displayed IP address
        /// </summary>
        /// <param name="firstAddress">Address shown for the first network</param>
        /// <param name="secondAddress">Address shown for the second network</param>
        public void ChangeStore(string firstAddress, string secondAddress)
        {
            // Both addresses arrive together, so each control picks the one for its own network
            // and ignores the other.
            switch (networkRank)
            {
                case NetworkRank.Primary:
                    SendToDisplays(new TextValueEventArgs(firstAddress));
                    break;
                case NetworkRank.Secondary:
                    SendToDisplays(new TextValueEventArgs(secondAddress));
                    break;
            }
        }
    }
}
