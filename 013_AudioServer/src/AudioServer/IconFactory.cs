/*
 * Declares an assigner function shown as a string display, with valid input and output, unknown
 * units and a green LED. It keeps the CueManager given at construction. Values that reach it are
 * ignored.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.AudioServer.CueAutomation;
using System.Diagnostics.CodeAnalysis;

namespace AudioServer
{
    /// <summary>
    ///  This class manages the CueNo display
    /// </summary>
    internal class IconFactory: AssignerFunction
    {
        /// <summary>
        /// Static, so one trace source under the name CueNavigatorDisplay serves every instance.
        /// </summary>
        private static readonly SeverityTraceSource managerList = new SeverityTraceSource("CueNavigatorDisplay");
        /// <summary>
        /// Set once in the constructor; none of the methods shown here read it.
        /// </summary>
        private readonly CueManager logCache;

        public IconFactory(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords, CueManager activeNames)
            : base( nameToken, reasonCount, 
                    syncObjectLength, activeKeywords, DisplayAs.DisplayAsString, null, 
                    InputValidity.InputValid, OutputValidity.OutputValid,
                    DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true )
        {
            logCache = activeNames;
        }

        /// <summary>
        /// Empty override, so values sent to this assigner change nothing.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
