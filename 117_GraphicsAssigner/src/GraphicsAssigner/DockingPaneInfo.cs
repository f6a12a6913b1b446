/*
 * Mirrors another function's legends as a string list. A helper control is bound by name to that
 * function, and on each prepare event the helper's base colour and legends are copied to this
 * function's displays.
 */
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class DockingPaneInfo :
        AssignerFunction
    {
        private AutoEventAssignerControl helperControl;

        #region Constructors

        public DockingPaneInfo(string name, AssignerRegularity regularity, int regular,
            int index, string functionName, AssignerFunctionLocation location)
            : this(new FunctionId(name, regularity, regular, index),
                functionName, location)
        { }

        /// <summary>
        /// The helper binds with the same regularity, regular and index as this function, at the
        /// given location.
        /// </summary>
        public DockingPaneInfo(FunctionId functionId, string functionName, AssignerFunctionLocation location)
            : base(functionId, DisplayAs.StringListDisplay, new StringListValueEventArgs(),
            InputValidity.NotValid, OutputValidity.Valid, DisplayUnits.NoUnits, LedColourType.NoLed, true)
        {
            helperControl = new AutoEventAssignerControl(functionId.Name + "_HelperCtrl", AssignerRegularity.Internal, 0, 0);
            helperControl.PrepareChanged += OnPrepareChanged;
            AddLegend("Lgnd");

            Assigner.TheAssigner.AssignByName(helperControl, functionName, functionId.Regularity, functionId.Regular,
                functionId.Index, location);
        }

        #endregion

        #region Private Methods

        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            SetBaseColour(e.BaseColour, true);
            // Null legends send an empty list rather than calling ToList on null.
            SendToDisplays(e.Legends != null
                ? new StringListValueEventArgs(e.Legends.ToList())
                : new StringListValueEventArgs());
        }

        #endregion

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}
