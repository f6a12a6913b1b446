/*
 * Binds a rack slot and a slave index, both set as WPF dependency properties, onto a
 * single-subject routing view model. A change to either property runs RefreshContext, which
 * validates display state outside the designer and then calls ApplyContextToViewModel. That
 * override first lets the base class apply its own context. It then stops with a trace if the view
 * model is not a SingleSubjectRoutingViewModel, the slot is null, or the slave value is not a
 * boxed int. Otherwise it passes the per-rack-slot regularity, the slot's Regular and the slave
 * index to the view model.
 */
namespace FrontPanel.Shared
{
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Windows;

    using PRIRORA.NetworkTypes;

    using PRIRORA.Severity;

    using PRIRORA.ViewModel.Routing;
    using PRIRORA.FrontPanel.Shared.Routing;

    public class EffectsRackSlotRoutingContext : RoutingTriggerContext
    {
        /// <summary>
        /// Regularity sent with every routing update from this context, whatever RackSlotId's own
        /// regularity is; only the slot's Regular is taken from RackSlotId.
        /// </summary>
        public const AssignerRegularity RackSlotRoutingRegularity = AssignerRegularity.PerRackSlot;
        /// <summary>
        /// Slave index sent in place of any negative slave value, standing for the slot's master
        /// routing.
        /// </summary>
        public const int RackSlotMasterRoutingIndex = -1;
        static readonly SeverityTraceSource s_trace = new SeverityTraceSource("EffectsRackSlotRoutingContext", true);

        /// <summary>
        /// Any new value, null included, triggers a refresh; the callback ignores the old and new
        /// values and reads the property again.
        /// </summary>
        public static readonly DependencyProperty RackSlotIdProperty =
            DependencyProperty.Register(
                nameof(RackSlotId), typeof(RegularityRegularValueEventArgs), typeof(EffectsRackSlotRoutingContext),
                new PropertyMetadata((d, e) => ((EffectsRackSlotRoutingContext)d).HandleContextChanged()));

        /// <summary>
        /// Typed as object so bindings can supply any value; ApplyContextToViewModel accepts only a
        /// boxed int and traces a warning for anything else, null included.
        /// </summary>
        public static readonly DependencyProperty SlaveRegularProperty =
            DependencyProperty.Register(
                "SlaveRegular", typeof(object), typeof(EffectsRackSlotRoutingContext), new PropertyMetadata((d, e) => ((EffectsRackSlotRoutingContext)d).HandleActiveSlaveRegularityOnChanged()));

        public RegularityRegularValueEventArgs RackSlotId
        {
            get
            {
                return (RegularityRegularValueEventArgs)GetValue(RackSlotIdProperty);
            }
            set
            {
                SetValue(RackSlotIdProperty, value);
            }
        }

        void HandleContextChanged()
        {
            RefreshContext();
        }

        public object SlaveRegular
        {
            get
            {
                return GetValue(SlaveRegularProperty);
            }
            set
            {
                SetValue(SlaveRegularProperty, value);
            }
        }

        void HandleActiveSlaveRegularityOnChanged()
        {
            RefreshContext();
        }

        /// <summary>
        /// Zero and above count as real slave indexes: 2 passes, while -3 fails and is replaced by
        /// RackSlotMasterRoutingIndex.
        /// </summary>
        static bool IsValidSlaveRegular(int value)
        {
            return value >= 0;
        }

        void RefreshContext()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "HandleContextChanged");

            // Validation is skipped inside the designer, but the view model is still updated.
            if (!DesignerProperties.GetIsInDesignMode(this))
                ValidateDisplayState();

            ApplyContextToViewModel();
        }

        protected override void ApplyContextToViewModel()
        {
            base.ApplyContextToViewModel();

            var viewModel = RoutingViewModel as SingleSubjectRoutingViewModel;
            if (viewModel == null)
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "ApplyContextToViewModel: no VM");
                return;
            }

            var rackSlotId = RackSlotId;
            if (rackSlotId == null)
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ApplyContextToViewModel: null rack slot ID");
                return;
            }

            var slaveRegularValue = SlaveRegular;
            if (!(slaveRegularValue is int))
            {
                s_trace.TraceEvent(TraceEventType.Warning, 0, "ApplyContextToViewModel: invalid type for slave regular");
                return;
            }

            var rackSlotRegular = rackSlotId.Regular;
            var slaveRegular = (int)slaveRegularValue;
            // For example, SlaveRegular 4 sends 4, and SlaveRegular -2 sends -1.
            var activeSlaveRegular = IsValidSlaveRegular(slaveRegular) ? slaveRegular : RackSlotMasterRoutingIndex;
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "ApplyContextToViewModel: applying {0} {1}", rackSlotRegular, activeSlaveRegular);

            viewModel.SetRoutingProperties(RackSlotRoutingRegularity, rackSlotRegular, activeSlaveRegular);
        }
    }
}
