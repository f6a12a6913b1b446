/*
 * ResourceList is a routing context for a rack slot plus an optional slave index. A change to
 * either RackSlotId or SlaveRegular checks the display state outside the designer and re-applies
 * the context. The override sets the base routing point and then validates the inputs in order,
 * which are the view model, the slot ID and the slave value, tracing and stopping at the first
 * failure. On success it always routes with FiniteRackAssignerFunction, using the slot's regular
 * and the slave index, or -1 for the master.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Routing;

namespace FrontPanel.Shared
{
    /// <summary>
    /// Trigger action for effects racks.  This trigger targets the visual and sets its
    /// properties based on the context of the action (and other things).
    /// </summary>
    public class ResourceList : ResourceTree
    {
        public const AssignerRegularity RackSlotRoutingRegularity = AssignerRegularity.FiniteRackAssignerFunction;
        /// <summary>
        /// The value -1 is the index sent when the slave value is negative, and it stands for the
        /// rack slot master.
        /// </summary>
        public const int RackSlotMasterRoutingIndex = -1;

        #region DependencyProperties

        /// <summary>
        /// Trace events go to a source named "EffectsRackSlotRoutingContext", at Verbose level for
        /// the normal flow and Warning level for rejected input.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EffectsRackSlotRoutingContext", true);

        public static readonly DependencyProperty RackSlotIdProperty = DependencyProperty.Register(
            "RackSlotId",
            typeof(RegularityRegularValueEventArgs),
            typeof(ResourceList),
            new PropertyMetadata((d, e) => ((ResourceList)d).OnRackSlotIdChanged()));

        public RegularityRegularValueEventArgs RackSlotId
        {
            get { return (RegularityRegularValueEventArgs)GetValue(RackSlotIdProperty); }
            set { SetValue(RackSlotIdProperty, value); }
        }
        private void OnRackSlotIdChanged()
        {
            HandleContextChanged();
        }

        /// <summary>
        /// The property is typed as object, so a binding may supply any value; only a boxed Int32
        /// is accepted later.
        /// </summary>
        public static readonly DependencyProperty SlaveRegularProperty = DependencyProperty.Register(
            "SlaveRegular",
            typeof(object),
            typeof(ResourceList),
            new PropertyMetadata((d, e) => ((ResourceList)d).OnSlaveRegularChanged()));

        public object SlaveRegular
        {
            get { return GetValue(SlaveRegularProperty); }
            set { SetValue(SlaveRegularProperty, value); }
        }
        private void OnSlaveRegularChanged()
        {
            HandleContextChanged();
        }

        #endregion

        #region Private Static Methods

        /// <summary>
        /// Zero counts as a valid slave index, and only negative values are invalid.
        /// </summary>
        private static bool IsValidSlaveIndex(int slaveIndex)
        {
            return slaveIndex >= 0;
        }

        #endregion

        #region Private Methods

        private void HandleContextChanged()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "HandleContextChanged");
            if (!DesignerProperties.GetIsInDesignMode(this))
            {
                ValidateDisplayState();
            }
            DisconnectAspect();
        }

        /// <summary>
        /// Apply the new context to the view model.
        /// </summary>
        protected override void DisconnectAspect()
        {
            // The base routing point is applied before any of the early returns below.
            base.DisconnectAspect();

            var viewModel = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (viewModel == null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "ApplyContextToViewModel: no VM");
                return;
            }

            RegularityRegularValueEventArgs rackSlotId = RackSlotId;
            // With a null slot ID nothing is routed, although the routing point has already been
            // set.
            if (rackSlotId == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ApplyContextToViewModel: null rack slot ID");
                return;
            }

            object slaveRegular = SlaveRegular;
            // Any value other than a boxed int is rejected, for example a string "3", a long or
            // null, and the previous routing properties are left in place.
            if (!(slaveRegular is Int32))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ApplyContextToViewModel: invalid type for slave regular");
                return;
            }

            // Only Regular is taken from the slot ID. Its Regularity is ignored in favour of the
            // RackSlotRoutingRegularity constant.
            int regular = rackSlotId.Regular;
            int preparedValue = (int)slaveRegular;

            // For example, a slave value of 2 sends 2, while 0 sends 0 and -5 sends -1.
            int decidedValue = IsValidSlaveIndex(preparedValue) ? preparedValue : RackSlotMasterRoutingIndex;

            s_trace.TraceEvent(TraceEventType.Verbose, 0, "ApplyContextToViewModel: applying {0} {1}", regular, decidedValue);

            viewModel.SetRoutingProperties(RackSlotRoutingRegularity, regular, decidedValue);
        }

        #endregion
    }
}
