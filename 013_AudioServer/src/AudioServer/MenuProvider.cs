/*
 * A read-only integer display that keeps the sync source it was built for and registers itself
 * with the DSP clock control as a clock-select listener for the given redundancy rank.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;

namespace AudioServer
{
    internal class MenuProvider : ReadonlyIntAssignerFunction, ClockControl.IClockSelectListener
    {
        private readonly SyncSource cancelHeader;
        public MenuProvider(string nameToken, string[] reasonCount, SyncSource syncObjectLength, int activeKeywords, RedundancyRank activeNames)
            : base(nameToken, AssignerRegularity.No, 0, 0, activeKeywords)
        {
            cancelHeader = syncObjectLength;
            AddLegends(reasonCount);
            DspEngine.AddCommand.ClockControl.AddClockSelectListener(this, activeNames);
        }
    }
}
