/*
 * Shows a formatted display number for a path, looked up in the path-number map viewer. When
 * following a master and the regularity has a master regularity, a helper bound to "FormatMaster"
 * supplies the master regular to look up. Otherwise the function's own regular and regularity are
 * looked up once at construction. ShowDisplayNumber records which path is shown and subscribes to
 * map changes, and OnMapChanged re-reads that path's number and sends it again only when it
 * differs.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.PathNumberMapViewer;
using Utils = PRIRORA.UtilsLib.Utils;

namespace GraphicsAssigner
{
    public class ConfigStack :
        AssignerFunction
    {
        private string displayFormat;

        private int pathRegular;

        private AssignerRegularity pathRegularity;
        /// <summary>
        /// -1 is treated as "no number mapped" throughout, and it is shown as empty text.
        /// </summary>
        private int currentDisplayNumber = -1;

        public ConfigStack(string name, AssignerRegularity regularity, int regular,
            int index, string format, bool followMaster)
            : base(name, regularity, regular, index, DisplayAs.TextDisplay,
                new TextValueEventArgs(string.Empty), InputValidity.NotValid, OutputValidity.Valid,
                DisplayUnits.NoUnits, LedColourType.NoLed, true)
        {
            displayFormat = format;

            if (followMaster &&
                (AssignerRegularityHelper.GetMasterRegularity(regularity) != AssignerRegularity.None))
            {
                var masterControl = new AutoEventAssignerControl("MasterRegularCtl", AssignerRegularity.Internal,
                    0, 0);
                masterControl.DisplayChanged += OnMasterRegularChanged;
                Assigner.TheAssigner
                    .AssignByName(masterControl, "FormatMaster", regularity, regular, 0,
                        AssignerFunctionLocation.Console);
            }
            else
            {
                ShowDisplayNumber(regular, regularity);
            }
        }

        private void OnMasterRegularChanged(object sender, ValueEventArgs e)
        {
            var intEventArgs = e as NullableIntValueEventArgs;

            if (intEventArgs != null)
            {
                int regular = Regular;
                AssignerRegularity regularity = Regularity;
                // A value selects the master path at the master regularity. A null value falls
                // back to this function's own regular and regularity. For example, a master
                // regular of 5 looks up (master regularity, 5).
                int? nullableValue = intEventArgs.NullableIntValue;
                if (nullableValue.HasValue)
                {
                    nullableValue = intEventArgs.NullableIntValue;
                    regular = nullableValue.Value;
                    regularity = AssignerRegularityHelper.GetMasterRegularity(Regularity);
                }
                ShowDisplayNumber(regular, regularity);
            }
        }

        private void ShowDisplayNumber(int regular, AssignerRegularity regularity)
        {
            pathRegular = regular;
            pathRegularity = regularity;

            currentDisplayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);
            if (currentDisplayNumber != -1)
            {
                // For example, format "Disp {0}" with number 3 sends "Disp 3".
                SendToDisplays(new TextValueEventArgs(string.Format(displayFormat, currentDisplayNumber)));
            }
            else
            {
                SendToDisplays(new TextValueEventArgs(string.Empty));
            }

            // Removing the handler before adding it keeps exactly one subscription, however often
            // this runs, for example once per master change.
            PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        private void OnMapChanged(object sender,
            AssignerRegularityEventArgs e)
        {
            // Map changes for other regularities are ignored. An unchanged number is not sent
            // again.
            if (e.Regularity == pathRegularity)
            {
                int displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(pathRegularity, pathRegular);
                if (displayNumber != currentDisplayNumber)
                {
                    currentDisplayNumber = displayNumber;
                    if (displayNumber != -1)
                    {
                        SendToDisplays(new TextValueEventArgs(string.Format(displayFormat, displayNumber)));
                    }
                    else
                    {
                        SendToDisplays(new TextValueEventArgs(string.Empty));
                    }
                }
            }
        }

        protected override void Input(ValueEventArgs e)
        {

        }
    }
}
