using System;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.RalneRen.Platform;
using System.Diagnostics;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// A switch function which selects its address on the partner BusSelectFunction,
    /// and lights when that address is the current selection.
    /// </summary>
    internal class SymbolSetDriveConverter : AssignerFunction
    {
        /// <summary>
        /// Each switch lights on its own when its address is the selection, and a press hands its
        /// address to the partner.
        /// </summary>
        private static readonly SeverityTraceSource s_Logger = new SeverityTraceSource("BusSelectSwitchFunction");

        public SymbolSetDriveConverter(string name, AssignerRegularity regularity, int regular, int index, BusSelectFunction busSelect)
            : base(name, regularity, regular, index, DisplayAs.Invisible, LedValueEventArgs.Off, InputValidity.Max, OutputValidity.Max, DisplayUnits.Count, LedColourType.Red, true)
        {
            AddLegends(s_Legends);
            m_Holder = busSelect;
        }

        private static readonly string[] s_Legends = new string[] { "Sel" };
        private readonly BusSelectFunction m_Holder = null;

        /// <summary>
        /// Pass the input for this select address onto the EncoderDecoderFunction
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            var sv = e as SwitchValueEventArgs;
            if (sv == null)
            {
                s_Logger.TraceEvent(TraceEventType.Error, 0, "Input() received unsupported value {0}.", e);
                return;
            }
            // We want presses and double presses to do something. Register either way.
            if (sv.SwitchValue == SwitchEventType.Press || sv.SwitchValue == SwitchEventType.DoublePress)
            {
                // Press and double press both select; any other switch event is ignored.
                m_Holder.SetValue(new RegularityRegularValueEventArgs(Regularity, Regular), false);
            }
        }

        /// <summary>
        /// My partner function has changed the choice of Bus, tell the hardware to reflect that
        /// </summary>
        public void RegisterPlugin()
        {
            var currentSelection = m_Holder.CurrentSelection;

            // On only for an exact regularity and regular match; everything else sends Off.
            LedValueEventArgs lightSwitch = (currentSelection.Regularity == Regularity && currentSelection.Regular == Regular) ? LedValueEventArgs.On : LedValueEventArgs.Off;
            SendToDisplays(lightSwitch);
        }
    }
}
