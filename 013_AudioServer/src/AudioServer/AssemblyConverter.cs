/*
 * Provides the on/off switch for one input channel of an automatic gain block, and it starts off.
 * The constructor registers a single switch labelled "In", plain snapshot storage and relative
 * bool grouping, then records the owning block and its channel index. On a hardware update it
 * traces the new value and calls the owner's DisablePane with that index. DisablePane reads this
 * switch's value and sends it to the DSP object under the owner's lock, and it writes nothing
 * while no DSP object is allocated.
 */
using System.Diagnostics;
using System.Xml.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// AutoGain channel in function class.
    /// </summary>
    internal class AssemblyConverter : PRIRORA.GenericFunctionLib.BoolGenericFunction
    {
        public AssemblyConverter(string queryHeader, int currentKeywords, PRIRORA.NetworkTypes.AssignerRegularity firstUserData, int timerMap, int nodeLength, EmulatorDictionary nextReason) : base(wrapperID, false)
        {
            SetFunctions(new GenericAssignerFunction[] { new SwitchGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, childSession, this) }, new PRIRORA.GenericFunctionLib.GenericStorage[] { new SnapshotStorageGenericStorage(this, nextReason.AutoSection) }, new PRIRORA.GenericFunctionLib.GenericGrouping[] { new BoolRelativeMasterSlaveGenericGrouping(this) });
            captionDisposed = nextReason;
            parentHandler = nodeLength;
        }

        protected override void UpdateHardware()
        {
            EmulatorDictionary.queryHeader.TraceEvent(TraceEventType.Verbose, 0, "AutoGainChannelInStateFunction: Update Hardware called with value {0}", CurrentBoolValue);
            captionDisposed.DisablePane(parentHandler);
        }
        private static readonly PRIRORA.NetworkTypes.BoolValueEventArgs wrapperID = PRIRORA.NetworkTypes.BoolValueEventArgs.False;
        private static readonly string[] childSession = { "In" };
        private readonly EmulatorDictionary captionDisposed;
        /// <summary>
        /// The owner creates one instance for each channel from 0 to 23 and passes the same loop
        /// index here and as the assigner index.
        /// </summary>
        private readonly int parentHandler;
    }
}
