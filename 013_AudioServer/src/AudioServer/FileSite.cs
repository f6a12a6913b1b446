/*
 * Acts as the labelled, routable DSP source for a path tree's file output. It exposes a single
 * route, index 1 named Output at a fixed routing point. Labels and the leg count come from the
 * tree's current format, giving blank labels and zero legs when there is no format or no tree.
 * Output slots are looked up through the tree per leg. lockDisposed announces teardown by raising
 * a Cleared legs event and then a slot event for each leg.
 */
using System;
using System.Xml.Serialization;

using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine.IO;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace AudioServer
{
    /// <summary>
    /// Represents the output of the file.
    /// </summary>
    internal class FileSite : ILabelsFormat, IDspSource
    {
        private const string syncObjectPosition = "Output";

       private const RoutingPoint currentPropStore = RoutingPoint.myFileOutput;

        public FileSite(PathTree queryHeader)
        {
            previousGenerator = queryHeader;
        }

        private readonly PathTree previousGenerator;
        /// <summary>
        /// Get the format of the file.
        /// </summary>
        private Format SelectOutline()
        {
            // Get the format, if the file exists.
            return previousGenerator != null ? previousGenerator.ShowAction : null;
        }

        /// <summary>
        /// Fixed index of the only route this source exposes; Index returns it.
        /// </summary>
        public const int firstFilter = 1;
        public int Index { get { return firstFilter; } }
        public string RouteName { get { return syncObjectPosition; } }
        public RoutingPoint RoutingPoint { get { return currentPropStore; } }

        public ILabelsFormat FormatLabeller { get { return this; } }
        /// <summary>
        /// Gets the format label for the file.
        /// </summary>
        public string FormatLabel
        {
            get
            {
                Format currentFormat = SelectOutline();
                return currentFormat != null ? currentFormat.DisplayName : String.Empty;
            }
        }

        /// <summary>
        /// Builds one label per format component using the given selector. With no format, it asks
        /// for blank labels for NumLegs(), which is 0 in that case.
        /// </summary>
        private string[] QuoteFile(Func<FormatComponent, string> queryHeader)
        {
            Format currentFormat = SelectOutline();
            return currentFormat != null ?
                FormatComponentLabeller.GetComponentLabels(currentFormat, queryHeader) :
                FormatComponentLabeller.GetBlankComponentLabels(NumLegs());
        }

        public string[] ComponentLabels
        {
            get { return QuoteFile(c => c.Label); }
        }

        public string[] ComponentFullLabels
        {
            get { return QuoteFile(c => c.FullLabel); }
        }

        // IHasLegs.

        public int NumLegs()
        {
            // The leg count follows the format's component count, e.g. a format with 2 components
            // gives 2 legs; no format gives 0.
            Format format = SelectOutline();
            if (format != null)
                return format.NumComponents;
            else
                return 0;
        }

        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged;

        private void DeleteToolbox(LegsConfigChangeEventArgs queryHeader)
        {
            var tmp = NumLegsChanged;
            if (tmp != null)
                tmp(this, queryHeader);
        }

        // IDspSource.

        public bool GetDspOutputSlot(out int outputSlot, int leg)
        {
            // The lookup goes straight to the path tree for the given leg.
            return previousGenerator.SearchBuilder(out outputSlot, leg);
        }

        public event EventHandler<DspSlotEventArgs> OutputSlotChanged;

        /// <summary>
        /// The slot is looked up only when someone is subscribed, and the event carries the leg
        /// together with that slot.
        /// </summary>
        private void DeleteAssistant(int queryHeader)
        {
            var tmp = OutputSlotChanged;
            if (tmp != null)
            {
                int slot;
                GetDspOutputSlot(out slot, queryHeader);
                tmp(this, new DspSlotEventArgs(queryHeader, slot));
            }
        }

        // Local methods.

        public void lockDisposed()
        {
            // Fire these events before we unsubscribe, so all interested parties are still subscribed.
            DeleteToolbox(new LegsConfigChangeEventArgs(NumLegs(), LegsConfigChangeStyle.Cleared));
            // NumLegs() is read again on each pass from the current format; with 2 legs, slot
            // events for legs 0 and 1 follow the Cleared event.
            for (int i = 0; i < NumLegs(); ++i)
                DeleteAssistant(i);
        }
    }
}
