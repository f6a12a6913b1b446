using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Events;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    /// <summary>
    /// Read-only LED that flashes while the "&lt;name&gt; Route Names" source holds any text or
    /// list entries, and stays on otherwise.
    /// </summary>
    public class WindowSettings : AssignerFunction
    {
        private AutoEventAssignerControl currentQuery;

        public WindowSettings(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, string containerInstance, LedColourType nameHandle = LedColourType.None)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.FaderLed, new LedValueEventArgs(LedStatus.ON,
                   LedColourType.None, LedColourType.None), InputValidity.SingleReadOnly, OutputValidity.SingleChannel, DisplayUnits.Analogue, nameHandle, true)
        {
            this.currentQuery = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.NoGroup, 0, 0);
            this.currentQuery.DisplayChanged += this.HideOptions;
            Assigner.TheAssigner.AssignByName(this.currentQuery, containerInstance + " Route Names", sessionPosition, idInstance, userDataAvailable, AssignerFunctionLocation.MenuTools);
        }

        private void HideOptions(object childHandler, ValueEventArgs sessionPosition)
        {
            this.SendToDisplays(new LedValueEventArgs(WindowSettings.ShowSelection(sessionPosition), LedColourType.None, LedColourType.None));
        }

        /// <summary>
        /// Null or empty content, or any other value type, gives ON. Only non-empty content gives
        /// Flashing.
        /// </summary>
        private static LedStatus ShowSelection(ValueEventArgs childHandler)
        {
            var list = childHandler as StringListValueEventArgs;
            if (list!=null)
            {
                List<string> t = list.StringListValue;
                // A null list and an empty list are treated alike.
                if (t == null || t.Count == 0)
                    return LedStatus.ON;
                return LedStatus.Flashing;
            }
            var text = childHandler as TextValueEventArgs;
            if (text != null)
            {
                if (string.IsNullOrEmpty(text.TxtValue))
                    return LedStatus.ON;
                return LedStatus.Flashing;
            }
            return LedStatus.ON;
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
