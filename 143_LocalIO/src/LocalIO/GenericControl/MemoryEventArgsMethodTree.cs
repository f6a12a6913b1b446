/*
 * Keeps the displays supplied with a full snapshot of one card's I/O settings. The snapshot
 * gathers the settings of every ADC, DAC and Rensavia input and output pair into one
 * InternalIOSettings, sent as a one-element device list. It is sent at construction, again
 * whenever any channel's SettingsChanged fires, and whenever a DevicesSettingsValueEventArgs input
 * arrives as a refresh request. Unlike ConnectionDesignerMethodTree, any change resends the whole
 * snapshot rather than one channel.
 */
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.IOCard;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.RouterCard;
using PRIRORA.Severity;

namespace LocalIO.GenericControl
{
    internal sealed class MemoryEventArgsMethodTree
        : AssignerFunction
    {
        private readonly Card041 variableTokenAndchildWrapper;

        public MemoryEventArgsMethodTree(int outputCollection, Card041 childWrapper)
            : base("IOSettings", AssignerRegularity.Absolute, outputCollection, 0, DisplayAs.IOSettings) 
        {
            variableTokenAndchildWrapper = childWrapper;
            HideDomain();
            BatchBuildBitmap();
        }

        private static readonly SeverityTraceSource childUserData = new SeverityTraceSource("LocalIO.RouterCardIOSettingsAssignerFunction");

        private void HideDomain()
        {
            InsertPartition(variableTokenAndchildWrapper.Adcs());
            InsertPartition(variableTokenAndchildWrapper.Dacs());
            InsertPartition(variableTokenAndchildWrapper.RensaviaInputPairs());
            InsertPartition(variableTokenAndchildWrapper.RensaviaOutputPairs());
        }

        private void InsertPartition<outputCollection>(IEnumerable<CardIO<outputCollection>> c)
        {
            foreach (var x in c)
            {
                // The handler ignores its arguments and always rebuilds the full snapshot, so it
                // does not matter which channel raised the event.
                x.DeviceIO.SettingsChanged += ShowMemory<outputCollection>;
            }
        }

        public void BatchBuildBitmap()
        {
            SendToDisplays(new DevicesSettingsValueEventArgs(new DeviceSettings[] { AllocateDirectory() }));
        }

        public InternalIOSettings AllocateDirectory()
        {
            // Each ToArray reads the settings at call time, so the snapshot reflects the state
            // when it is built.
            return new InternalIOSettings
            {
                Adcs = variableTokenAndchildWrapper.AdcSettings().ToArray(),
                Dacs = variableTokenAndchildWrapper.DacSettings().ToArray(),
                RensaviaInputs = variableTokenAndchildWrapper.RensaviaInputPairSettings().ToArray(),
                RensaviaOutputs = variableTokenAndchildWrapper.RensaviaOutputPairSettings().ToArray(),
            };
        }

        protected override void Input(ValueEventArgs e)
        {
            // Every input is traced, including those that do not trigger a refresh.
            childUserData.TraceEvent(TraceEventType.Information, 0, "{0} got request to refresh", Id);
            if (e is DevicesSettingsValueEventArgs)
                BatchBuildBitmap();
        }

        private void ShowMemory<outputCollection>(object c, SettingsEventArgs childWrapper)
        {
            BatchBuildBitmap();
        }
    }
}
