/*
 * Serves as the single-leg DSP destination for a talkback group input. Routing an input slot is
 * forwarded to the path tree, and clearing the route sends the silence source the same way. The
 * leg count is fixed at 1, and the object has no format labeller.
 */
using System;

using PRIRORA.AudioEngineLib;
using PRIRORA.DspIO;
using PRIRORA.SolraLor;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint;

namespace AudioServer
{
    class StoreEventArgs : IDspDest
    {
        public const int reasonLength = 1;
        public const int activeLine = 1;

        bool IDspDest.ClearInputRoute(int queryHeader)
        {
            // Clearing routes the silence source through MakeInputRoute on the interface, so an
            // override in a derived class is used too.
            return ((IDspDest)this).MakeInputRoute(FixedRoutes.SILENCE, queryHeader);
        }

        public StoreEventArgs(PathTree queryHeader)
        {
            previousGenerator = queryHeader;
        }

        private readonly PathTree previousGenerator;
        #region ISimpleRoutable Members
        public int Index { get; internal set; }
        public string RouteName { get { return "TB Input"; } }
        public RoutingPoint RoutingPoint { get { return RoutingPoint.talkbackGroupIn; } }

        public virtual bool MakeInputRoute(int inputSlot, int leg = 0)
        {
            // The leg is not used since there is only one.
            return previousGenerator.ReduceFunction(inputSlot);
        }
        #endregion

        /// <summary>
        /// Subscriptions are discarded because the leg count is fixed at 1.
        /// </summary>
        public event EventHandler<LegsConfigChangeEventArgs> NumLegsChanged
        {
            add { }
            remove { }
        }
        public ILabelsFormat FormatLabeller { get { return null; } }
        public int NumLegs() { return 1; }
    }
}
