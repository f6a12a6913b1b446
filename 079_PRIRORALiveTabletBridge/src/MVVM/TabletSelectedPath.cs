/*
 * Publishes the tablet's selected path as a console-wide assigner function named from the instance
 * prefix plus "TabletSelectedPath". The nested function takes only regularity and regular values.
 * It drops a value equal to the last one displayed, otherwise sends it to displays and records its
 * regularity, which HasValidPath checks against NotSet. The Overview layer from LayerManager is
 * watched as well. When it changes and the last displayed path is no longer in it, a no-path value
 * is sent and the selection cleared.
 */
using System;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AssignerFunction = PRIRORA.AssignerLib.AssignerFunction;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    public class TabletSelectedPath
    {
        private sealed class TabletSelectedPathFunction : AssignerFunction
        {
            /// <summary>
            /// The getter is private; only HasValidPath reads it.
            /// </summary>
            public AssignerRegularity CurrentSelectionRegularity { private get; set; }

            public TabletSelectedPathFunction(FunctionId functionId) :
                base(
                    functionId,
                    DisplayAs.DisplayAsUnknown,
                    null)
            {
                this.CurrentSelectionRegularity = AssignerRegularity.NotSet;
            }

            protected override void Input(ValueEventArgs e)
            {
                var newRegularityRegularValueEventArgs = e as RegularityRegularValueEventArgs;

                if (newRegularityRegularValueEventArgs == null)
                {
                    return;
                }

                // A repeat of the last displayed value is dropped: displays are not updated and
                // the regularity stays as it was.
                if (newRegularityRegularValueEventArgs.Equals(this.LastDisplayedValue))
                {
                    return;
                }

                // Displays are updated before the regularity is recorded.
                SendToDisplays(newRegularityRegularValueEventArgs);


                this.CurrentSelectionRegularity = newRegularityRegularValueEventArgs.Regularity;
            }

            public bool HasValidPath()
            {
                return this.CurrentSelectionRegularity != AssignerRegularity.NotSet;
            }
        }

        public const string FunctionName = "TabletSelectedPath";

        /// <summary>
        /// One shared instance marks "no path": regularity NotSet, regular 0.
        /// </summary>
        private static readonly RegularityRegularValueEventArgs s_noPath = new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0);

        private readonly FunctionId m_functionId;

        private readonly OverviewLayer m_overviewLayer;

        private readonly TabletSelectedPathFunction m_tabletSelectedPathFunction;

        public TabletSelectedPath(string instancePrefix)
        {
            m_functionId = new FunctionId(instancePrefix + FunctionName, AssignerRegularity.PerConsole);

            m_tabletSelectedPathFunction = new TabletSelectedPathFunction(m_functionId);

            // The layer is fetched and subscribed to during construction, so an "Overview" layer
            // of type OverviewLayer must already exist.
            m_overviewLayer = Singleton<LayerManager>.Instance.GetLayer("Overview") as OverviewLayer;
            m_overviewLayer.OnLayerChanged += OverviewLayerOnLayerChanged;
        }

        public FunctionId FunctionId
        {
            get { return m_functionId; }
        }

        public bool HasValidPath()
        {
            return m_tabletSelectedPathFunction.HasValidPath();
        }

        private void OverviewLayerOnLayerChanged(int index1, int index2)
        {
            var lastValue = m_tabletSelectedPathFunction.LastDisplayedValue as RegularityRegularValueEventArgs;

            if (lastValue == null || m_overviewLayer == null)
            {
                return;
            }

            // If the last displayed path is still found in the overview layer, the selection
            // stays.
            if (m_overviewLayer.IndexOfRegular(0, lastValue.Regular, lastValue.Regularity) != -1)
            {
                return;
            }

            // The regularity is cleared first, so HasValidPath is false before the no-path value
            // reaches displays.
            m_tabletSelectedPathFunction.CurrentSelectionRegularity = s_noPath.Regularity;
            m_tabletSelectedPathFunction.SendToDisplays(s_noPath);
        }
    }
}
