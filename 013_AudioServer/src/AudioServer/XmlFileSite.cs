/*
 * A boolean generic function, false by default, shown as a switch with the FX EQ-in legends. It is
 * stored in snapshots of the converter's AutoSection and grouped with bool relative master/slave
 * grouping. On each hardware update it logs the current value at Verbose level through the shared
 * FormConverter.rootFont trace source, then calls RemoveActivator on the converter.
 */
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class XmlFileSite : BoolGenericFunction
    {
        private FormConverter _converter;
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.False;

        public XmlFileSite(string name, int index, AssignerRegularity regularity, int subIndex,
            FormConverter converter)
            : base(DefaultValue, false)
        {
            _converter = converter;
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, index, subIndex,
                    StandardLegends.FxEQInLegends, this),
                new SnapshotStorageGenericStorage(this, converter.AutoSection),
                new BoolRelativeMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            FormConverter.rootFont.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "ListenMicCompEqInFunction: Update Hardware called with value {0}", CurrentBoolValue);
            // RemoveActivator takes no argument, so the converter has to get the switch state by
            // its own means.
            _converter.RemoveActivator();
        }
    }
}
