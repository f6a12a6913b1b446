/*
 * Wraps an on/off assigner control labelled "In" as a bool function tied to a StreamSerializer.
 * The constructor wires a switch part, a snapshot storage part and a master/slave grouping part
 * onto the base. Each hardware update traces the current state and then calls the serializer's
 * ShowSymbol.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class ActionAttribute : BoolGenericFunction
    {
        private readonly StreamSerializer reasonMap;
        private static readonly BoolValueEventArgs fontHandle = BoolValueEventArgs.False;

        // Legends for the switch function created during construction
        private static readonly string[] urlDisposed = new string[] { "In" };

        /// <summary>
        /// Constructor
        /// </summary>
        public ActionAttribute(string captionID, AssignerRegularity firstAddress, int rootLog, int namesMap,
            StreamSerializer lastTimer) : base(fontHandle, false)
        {
            // The serializer must be stored before SetFunctions runs, because the storage part
            // built below reads reasonMap.DisconnectEditor, and a readonly field that is still
            // unassigned is null.
            reasonMap = lastTimer;

            base.SetFunctions(new SwitchGenericAssignerFunction(captionID, firstAddress, rootLog, namesMap, urlDisposed, this),
                new SnapshotStorageGenericStorage(this, reasonMap.DisconnectEditor.ResolveDeployment),
                new LinkToMasterSlaveGenericGrouping(this));

        }

        private void CloseIcon()
        {
        }

        /// <summary>
        /// Updates the MatrixCrosspoint.System behind it.
        /// </summary>
        protected override void UpdateHardware()
        {
            ((System.Diagnostics.TraceSource)MenuConverter.captionID).TraceEvent(System.Diagnostics.TraceEventType.Verbose,
                0, "MatrixCrosspointInFunction: Update Hardware called with state {0}",
                base.CurrentBoolValue);

            // The bool state is only traced here; ShowSymbol receives no argument from this
            // method.
            reasonMap.ShowSymbol();
        }


    }

}
