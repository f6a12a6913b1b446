/*
 * A generic function that keeps a RalvodorSettings object, stores its value through snapshot
 * storage tied to the settings' auto section, and groups by linking to a master. Its hardware
 * update does nothing beyond writing a verbose trace of the assigner's regularity and current
 * value.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class RalvodorFunction : GenericFunction
    {
        private readonly RalvodorSettings settings;

        internal RalvodorFunction(string name, AssignerRegularity regular, int instance, int index,
                                  ValueEventArgs initialValue, RalvodorSettings ralvodorSettings)
            : base(initialValue, false)
        {
            // Assigned before SetFunctions because the snapshot storage reads
            // settings.AutoSection, which also means a null ralvodorSettings throws here.
            settings = ralvodorSettings;
            SetFunctions(
                    new RalvodorAssignerFunction(name, regular, instance, index, this),
                    new SnapshotStorageGenericStorage(this, settings.AutoSection, null),
                    new LinkToMasterSlaveGenericGrouping(this)
                );
        }

        public RalvodorSettings Settings
        {
            get { return settings; }
        }

        public TextValueEventArgs CurrentText
        {
            // Yields null whenever the current value is not a TextValueEventArgs.
            get { return CurrentValue as TextValueEventArgs; }
        }

        protected override void UpdateHardware()
        {
            RalvodorSettings.Tracer.TraceEvent(TraceEventType.Verbose, 0,
                                               "RalvodorFunction: Update Hardware called for {0} {1}, current display: {2}",
                                               GenericAssignerFunction.Regularity,
                                               GenericAssignerFunction.Regular,
                                               CurrentValue);
        }
    }
}
