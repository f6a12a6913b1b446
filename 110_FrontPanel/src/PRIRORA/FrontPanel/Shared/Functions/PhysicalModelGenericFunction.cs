/*
 * Holds the console's physical model as an enum function and exposes it through
 * IPhysicalModelStore as a property you can read and set. It is kept in console storage and
 * force-loaded in the constructor. Its hardware update only writes the model to a trace source at
 * information level.
 */
using System.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;

namespace PRIRORA.FrontPanel.Shared.Functions
{

    public class PhysicalModelGenericFunction : EnumGenericFunction<PhysicalModel>, IPhysicalModelStore
    {
        public PhysicalModel CurPhysicalModel { get { return CurrentEnumValue.EnumValue; }
            // Setting the property goes through SetValue with the event args for that enum value,
            // so it follows the normal change path.
            set { SetValue(EnumValueEventArgs<PhysicalModel>.GetEnumValueEventArgs(value)); }
        }

        public PhysicalModelGenericFunction(string name, AssignerRegularity regularity, int regular, int index,
            EnumValueEventArgs<PhysicalModel> initValue)
            : base(initValue)
        {
            ConsoleStorageGenericStorage storage;
            SetFunctions(
                new EnumGenericAssignerFunction<PhysicalModel>(name, regularity, regular, index,
                    new[] {"PMdl", "PhysModel"}, this, DisplayAs.DisplayAsEnum),
                storage = new ConsoleStorageGenericStorage(this),
                new NoGenericGrouping(this));
            // The storage part is kept in a local so it can be force-loaded after SetFunctions has
            // connected it.
            storage.ForceLoad();
        }

        private static readonly SeverityTraceSource traceSource = 
                    new SeverityTraceSource("PhysicalModelGenericFunction", SourceLevels.Information);

        protected override void UpdateHardware()
        {
            // Only a trace message is written. No hardware is driven.
            traceSource.TraceEvent(TraceEventType.Information, 0, "PhysicalModel set to {0}.", CurPhysicalModel);
        }
    }
}
