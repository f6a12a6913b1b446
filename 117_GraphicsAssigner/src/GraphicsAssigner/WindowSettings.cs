/*
 * Drives an LED from the contents of the function named "<name> Route Names", read through a
 * per-console helper. A non-empty string list or non-empty text makes the LED flash. Anything else
 * leaves it steady. Input is marked invalid and ignored.
 */
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class WindowSettings : AssignerFunction
    {
        private AutoEventAssignerControl currentQuery;

        /// <summary>
        /// nameHandle is passed to the base as its LED colour and defaults to NotSet. The LED
        /// starts steady.
        /// </summary>
        public WindowSettings(string childHandler, AssignerRegularity sessionPosition, int idInstance, int userDataAvailable, string containerInstance, LedColourType nameHandle = LedColourType.NotSet)
            : base(childHandler, sessionPosition, idInstance, userDataAvailable, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Create(LedStatus.On,
                   LedColourType.NotSet, LedColourType.NotSet), InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, nameHandle, true)
        {
            this.currentQuery = new AutoEventAssignerControl(childHandler + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            this.currentQuery.DisplayChanged += this.HideOptions;
            // The name is built by appending " Route Names" to containerInstance. For example,
            // "Mix" gives "Mix Route Names".
            Assigner.TheAssigner.AssignByName(this.currentQuery, containerInstance + " Route Names", sessionPosition, idInstance, userDataAvailable, AssignerFunctionLocation.Here);
        }

        private void HideOptions(object childHandler, ValueEventArgs sessionPosition)
        {
            this.SendToDisplays(LedValueEventArgs.Create(WindowSettings.ShowSelection(sessionPosition), LedColourType.NotSet, LedColourType.NotSet));
        }

        /// <summary>
        /// A null or empty list gives On, and a list with at least one entry gives Flash, even if
        /// that entry is an empty string. Null or empty text gives On. Any other value type also
        /// gives On.
        /// </summary>
        private static LedStatus ShowSelection(ValueEventArgs childHandler)
        {
            var list = childHandler as StringListValueEventArgs;
            if (list!=null)
            {
                List<string> t = list.StringListValue;
                if (t == null || t.Count == 0)
                    return LedStatus.On;
                return LedStatus.Flash;
            }
            var text = childHandler as TextValueEventArgs;
            if (text != null)
            {
                if (string.IsNullOrEmpty(text.TxtValue))
                    return LedStatus.On;
                return LedStatus.Flash;
            }
            return LedStatus.On;
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
