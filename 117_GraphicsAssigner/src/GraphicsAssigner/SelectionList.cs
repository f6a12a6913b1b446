/*
 * Displays a formatted path number for either this function's own regular or its master's. When
 * the flag is set and the regularity has a master, a helper assigned to "FormatMaster" decides
 * which one is used. Each reply picks the master regular, or falls back to the own regular when it
 * is null. ShowPathNumber records the chosen pair, displays it and subscribes to map changes.
 * OnMapChanged then refreshes the text whenever that pair's number changes.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace GraphicsAssigner
{
    public class SelectionList : AssignerFunction
    {
        private string format;
        private int pathRegular;
        private AssignerRegularity pathRegularity;
        /// <summary>
        /// Holds -1 when no path number is known, which is shown as empty text.
        /// </summary>
        private int pathNumber = -1;

        public SelectionList(string nextPropStore, AssignerRegularity syncObjectCache, int activeManager,
            int wrapperDisposed, string firstName, bool filterInitialized)
            : base(nextPropStore, syncObjectCache, activeManager, wrapperDisposed,
                 DisplayAs.DisplayAsString, new TextValueEventArgs(string.Empty),
                 InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, 0)
        {
            format = firstName;

            // The master route is taken only when the flag is set and the master regularity is
            // nonzero. Otherwise the own number is shown at once.
            if (filterInitialized && AssignerRegularityHelper.GetMasterRegularity(syncObjectCache) != 0)
            {
                var masterHelper = new AutoEventAssignerControl("MasterRegularCtl", AssignerRegularity.PerConsole, 0, 0);
                masterHelper.DisplayChanged += OnMasterChanged;
                Assigner.TheAssigner.AssignByName(masterHelper, "FormatMaster", syncObjectCache, activeManager, 0, AssignerFunctionLocation.ControlSurface);
            }
            else
            {
                // Arguments are regular first, then regularity, the reverse of the constructor's
                // order.
                ShowPathNumber(activeManager, syncObjectCache);
            }
        }

        private void OnMasterChanged(object sender, ValueEventArgs args)
        {
            // Replies that are not nullable ints are ignored.
            if (args is NullableIntValueEventArgs e)
            {
                var regularIndex = base.Regular;
                var masterRegularity = base.Regularity;
                // A null reply keeps the own regular and regularity. A value switches to that
                // regular under the master regularity derived from the own one.
                if (e.NullableIntValue.HasValue)
                {
                    regularIndex = e.NullableIntValue.Value;
                    masterRegularity = AssignerRegularityHelper.GetMasterRegularity(base.Regularity);
                }

                ShowPathNumber(regularIndex, masterRegularity);
            }
        }

        private void ShowPathNumber(int regular, AssignerRegularity regularity)
        {
            pathRegular = regular;
            pathRegularity = regularity;
            // The pair is stored first so that OnMapChanged re-queries the same regular and
            // regularity.
            pathNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(regularity, regular);

            // For example, a format of "P{0}" with number 5 gives "P5". A number of -1 gives empty
            // text.
            if (pathNumber != -1)
            {
                SendToDisplays(new TextValueEventArgs(string.Format(format, pathNumber)));
            }
            else
            {
                SendToDisplays(new TextValueEventArgs(string.Empty));
            }

            // The handler is removed before it is added, so a master change keeps one subscription.
            PathNumMapViewer.TheViewer.MapChanged -= OnMapChanged;
            PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
        }

        private void OnMapChanged(
            object sender, AssignerRegularityEventArgs args)
        {
            // Map changes for any other regularity cannot affect the stored pair, so they are
            // skipped.
            if (args.Regularity != pathRegularity)
                return;

            var newPathNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(pathRegularity, pathRegular);

            // An unchanged number sends nothing, so displays only receive real changes.
            if (newPathNumber == pathNumber)
                return;

            pathNumber = newPathNumber;
            if (newPathNumber != -1)
            {
                SendToDisplays(new TextValueEventArgs(string.Format(format, newPathNumber)));
            }
            else
            {
                SendToDisplays(new TextValueEventArgs(string.Empty));
            }
        }

        /// <summary>
        /// Input is ignored because this function only drives displays.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
