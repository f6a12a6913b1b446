/*
 * Drives an assigner switch whose legends and LED reflect whether a section start has been set. It
 * starts with the default legends; EditRegistry swaps in a legend showing the start as timecode
 * and turns the LED on, or restores the defaults and turns it off when no start frame is given.
 */
namespace AudioServer
{
    using System;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.TimecodeLib;

    /// <summary>
    /// Assigner function whose legends show the section start timecode once it has been set.
    /// </summary>
    internal class DockingPaneQueue : EventTriggerSwitchAssignerFunction
    {
        private static readonly string[] SectionOpenLegends = { "Set", "Set Section Start" };

        public DockingPaneQueue(string fnName, AssignerRegularity assignerRegularity, int fnKey, int fnPt, Action helpFn)
            : base(fnName, assignerRegularity, fnKey, fnPt, SectionOpenLegends, helpFn, null, null, null)
        {
        }

        internal void EditRegistry(CFrameRate currentFrameRate, int? sectionStartFrameNumber)
        {
            string[] legends;
            LedValueEventArgs legendsEnum;
            if (!sectionStartFrameNumber.HasValue)
            {
                legends = SectionOpenLegends;
                legendsEnum = LedValueEventArgs.Off;
            }
            else
            {
                // The frame number is rendered as timecode at the current frame rate, so the same
                // frame shows different text under a different rate.
                string startTimecodeString = new TimeFromTimecode(currentFrameRate, sectionStartFrameNumber.Value).ToString();
                legends = new[] { "Set", "Section Start " + startTimecodeString };
                legendsEnum = LedValueEventArgs.On;
            }

            this.ReplaceLegends(legends, true);
            this.SendToDisplays(legendsEnum);
        }
    }
}
