/*
 * Presents a studio monitor's output as a DSP source whose leg count, format label and component
 * labels are all read from the format the GroupResolver currently reports. Every query goes back
 * to the resolver through GetFormat, so nothing is cached here. A null resolver or format yields
 * an empty label, zero legs and blank component labels requested for zero legs. Output slots are
 * looked up per leg through the resolver's ShowOptions. valuesSet is the refresh point: it first
 * announces a rebuilt leg configuration, then raises one OutputSlotChanged per leg.
 */
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;
using System;

namespace AudioServer
{
    class IconManager : ILabelsFormat, PRIRORA.DspIO.IDspSource
    {
        private const string OutputRouteName = "Output";
        private const RoutingAssignerArgs.RoutingPoint OutputRoutingPoint = RoutingAssignerArgs.RoutingPoint.SourceStudioMonitor;
        /// <summary>
        /// The index of this source in the engine.
        /// </summary>
        public const int queryCollection = 1;

        private readonly GroupResolver monitorController;
        public IconManager(GroupResolver monitorController)
        {
            this.monitorController = monitorController;
        }

        /// <summary>
        /// Returns a format description for the studio monitor
        /// </summary>
        /// <returns></returns>
        private Format GetFormat()
        {
            // A null resolver and a resolver with no format both give null here, and every caller
            // treats that as no format.
            return monitorController?.SearchCondition;
        }
        public int Index => queryCollection;

        public string RouteName => OutputRouteName;

        public RoutingAssignerArgs.RoutingPoint RoutingPoint => OutputRoutingPoint;

        public ILabelsFormat FormatLabeller => this;

        public string FormatLabel
        {
            get
            {
                Format format = GetFormat();
                if (format != null)
                {
                    return format.DisplayName;
                }

                return string.Empty;
            }
        }

        private string[] GetLabels(Func<FormatComponent, string> labelSelector)
        {
            string[] result;
            Format format = GetFormat();
            if (format == null)
            {
                // Here NumLegs is also 0, because it reads the same null format, so blank labels
                // are asked for zero components.
                result = FormatComponentLabeller.GetBlankComponentLabels(NumLegs());
            }
            else
            {
                result = FormatComponentLabeller.GetComponentLabels(format, labelSelector);
            }

            return result;
        }

        public string[] ComponentLabels { get => GetLabels(component => component.Label); }

        public string[] ComponentFullLabels { get => GetLabels(component => component.FullLabel); }

        public int NumLegs()
        {
            Format format = GetFormat();
            if (format != null)
            {
                return format.NumComponents;
            }

            return 0;
        }

        /// <summary>
        /// event raised when the number of legs on this source change.
        /// </summary>
        public event EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> NumLegsChanged;
        private void OnNumLegsChanged(PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs args)
        {
            // Copying the delegate first keeps the null check and the call on the same handler
            // list, even if a subscriber detaches in between.
            EventHandler<PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs> changed =
                    NumLegsChanged;
            if (changed != null)
            {
                changed(this, args);
            }
        }
        /// <summary>
        /// Returns the output slot index of the output on this Studio Monitor
        /// </summary>
        /// <param name="outputSlot">Retrieves the output slot index of the output on this source</param>
        /// <returns>True if the slot index is available, false if not available</returns>
        public bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            return monitorController.ShowOptions(out outputSlot, leg);
        }

        /// <summary>
        /// event raised when the output slot changes.
        /// </summary>
        public event EventHandler<PRIRORA.DspIO.DspSlotEventArgs> OutputSlotChanged;

        private void OnOutputSlotChanged(int leg)
        {
            EventHandler<PRIRORA.DspIO.DspSlotEventArgs> changed =
                    OutputSlotChanged;
            if (changed != null)
            {
                int outputSlot;
                // Only the slot number is forwarded; the availability result of the lookup is not
                // passed on to listeners.
                GetDspOutputSlot(out outputSlot, leg);

                changed(this, new PRIRORA.DspIO.DspSlotEventArgs(leg, outputSlot));
            }
        }

        public void valuesSet()
        {
            // The leg-count notice goes first, so listeners know the new number of legs before the
            // per-leg slot notices arrive.
            OnNumLegsChanged(new PRIRORA.RoutingEngine.IO.LegsConfigChangeEventArgs(NumLegs(), PRIRORA.RoutingEngine.IO.LegsConfigChangeStyle.Rebuilt));
            // NumLegs is read again on each pass. A format with two components raises
            // OutputSlotChanged for legs 0 and 1, and no format raises none.
            for (int leg = 0; leg < NumLegs(); leg++)
            {
                OnOutputSlotChanged(leg);
            }
        }
    }
}
