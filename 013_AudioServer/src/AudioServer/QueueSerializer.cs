/*
 * Abstract base for routable DSP sources that get format and leg handling from ContextConverter.
 * Subclasses supply the route name and the output slot lookup. This class keeps the routing index
 * and raises OutputSlotChanged when told to.
 */
using System;
using PRIRORA.AudioServer.CentreSectionLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.DspIO;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine.IO;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    internal abstract class QueueSerializer : ContextConverter, IDspSource, IRoutable
    {
        #region Public

        protected QueueSerializer(MonitorSectionFormatCategory formatCategory) : base(formatCategory) {}

        #region IDspSource

        public abstract string RouteName { get; }

        /// <returns>boolean indicating success or failure</returns>
        public abstract bool GetDspOutputSlot(out int outputSlot, int leg);

        #endregion  // IDspSource

        #region IRoutable

        public int Index
        {
            get { return _index; }
            // Only code in the same assembly may assign the index.
            internal set { _index = value; }
        }

        public RoutingAssignerArgs.RoutingPoint RoutingPoint
        {
            // Every subclass reports the same manual PFL routing point.
            get { return RoutingAssignerArgs.RoutingPoint.ConnectionManualPfl; }
        }

        public event EventHandler<DspSlotEventArgs> OutputSlotChanged;

        protected void PrintPane(int inputSlot, int number)
        {
            // Wraps the slot and number in event args and raises OutputSlotChanged.
            PrintPane(new DspSlotEventArgs(inputSlot, number));
        }

        protected void PrintPane(DspSlotEventArgs e)
        {
            var handler = OutputSlotChanged;
            if (handler != null) handler(this, e);
        }

        #endregion // IRoutable

        #endregion

        #region Member data

        private int _index;

        #endregion
    }
}
