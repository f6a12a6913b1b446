/*
 * MEF exports this shared assigner function, which holds the configured count of Live Dante
 * Expansion virtual tie lines as an integer whose range runs from 0 to the reporter's current
 * maximum. The range is set at construction and reset whenever the reporter announces a new
 * maximum. When the framework calls UpdateHardware, the new value is traced and CountChanged is
 * raised. Consumers then read it through the interface's Count.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.LiveDanteExpansion.DualDomain;
using PRIRORA.LiveDanteExpansion.DualDomain.Reporting;
using PRIRORA.NetworkTypes;
using System;
using System.ComponentModel.Composition;

namespace LiveAudioServer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IProvidesLiveDanteExpansionVirtualTieLineCount))]
    internal sealed class VirtualTieLineCountFunction : EditorScopeRegistryTree, IProvidesLiveDanteExpansionVirtualTieLineCount
    {
        [ImportingConstructor]
        VirtualTieLineCountFunction(MaximumPermittedVtlsReporter vtlsReporter) : base(new RealValueEventArgs(), 0, vtlsReporter.MaximumVtls)
        {
            this.vtlsReporter = vtlsReporter;
            // Shown as an unitless linear integer with step 1; the two NaN arguments are passed as
            // they stand.
            base.PrintFunction(new ComponentEditorRegistryTree(CountFunctionId, DisplayAs.Int, CountLabels, this, false, ScaleType.Linear, double.NaN, double.NaN, 1, DisplayUnits.Unitless), new ClientStreamRegistryTree(this, GenericStorageProjectItemType.LiveDanteExpansion), new ToolboxOptionsRegistryTree(this));
            this.vtlsReporter.MaximumVtlsChanged += OnMaximumVtlsChanged;
            UpdateRange();
        }

        private const ushort MinimumCount = 0;

        private static readonly string[] CountLabels = new[]{"LDEC", "LDE VTL count", "Live Dante Expansion Virtual Tie Lines count"};

        private static readonly FunctionId CountFunctionId = new FunctionId("VirtualTieLinesCount", AssignerRegularity.LdeCoreRouter, 1, 0);

        private void UpdateRange()
        {
            // The lower bound is 0 and the upper bound is the reporter's maximum read at this
            // moment.
            base.FreeDisk(0, vtlsReporter.MaximumVtls);
        }

        protected override void UpdateHardware()
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Announcing change of configured VTL count on LDE to {0} in/out via UpdateHardware.", base.ExitCondition);
            OnCountChanged();
        }

        ushort IProvidesLiveDanteExpansionVirtualTieLineCount.Count
        {
            get
            {
                // Narrows the function's current value to ushort with an explicit cast.
                return (ushort) ExitCondition;
            }
        }

        readonly MaximumPermittedVtlsReporter vtlsReporter;

        public event EventHandler CountChanged;

        void OnCountChanged()
        {
            // Copying the delegate to a local first means an unsubscribe between the null check
            // and the call cannot cause a null invocation.
            var eventHandler = this.CountChanged;
            if (eventHandler != null)
            {
                eventHandler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A change in the permitted maximum only moves the range; it does not raise CountChanged.
        /// </summary>
        void OnMaximumVtlsChanged(object sender, EventArgs e)
        {
            UpdateRange();
        }
    }
}
