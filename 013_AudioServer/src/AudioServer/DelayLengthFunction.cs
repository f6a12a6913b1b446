/*
 * An integer-stepped delay-length control owned by a TeltanexCollection, starting at 0. Its
 * UpdateHardware override calls the owner's PrintAction. Values are stored in snapshots of the
 * owner's AutoSection with offset-relative grouping. The public methods change the display units
 * or gearing of its knob, or step the value by one.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.DisplayUtils;

namespace AudioServer
{
    class DelayLengthFunction : IntRealGenericFunction
    {
        static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        readonly TeltanexCollection delayBlock;

        public DelayLengthFunction(string functionName, AssignerRegularity regularity, int oscPort, int assignerId, TeltanexCollection owner)
            : base(defaultValue, 0.0, owner.BuildActivator)
        {
            // ExitMenuItem and SearchPage expect the knob created here. If the assigner function
            // is of another type, they trace an error and return without changing anything.
            SetFunctions(new KnobGenericAssignerFunction(functionName, regularity, oscPort, assignerId, DisplayAs.DisplayAsDelay,
                                                         StandardLegends.DelayLegends, this, false),
                         new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                         new OffsetRelativeMasterSlaveGenericGrouping(this));
            delayBlock = owner;
        }

        protected override void UpdateHardware()
        {
            delayBlock.PrintAction();
        }

        public void ExitMenuItem(DisplayUnits displayUnits)
        {
            if (!(GenericAssignerFunction is KnobGenericAssignerFunction func))
            {
                ((TraceSource)TeltanexCollection.nameToken).TraceEvent(TraceEventType.Error, 0, "DelayLengthFunction: Can't set display units to {0} as GenericAssignerFunction isn't a KnobGenericAssignerFunction", (object)displayUnits);
                return;
            }

            func.SetDisplayUnits(displayUnits, true);
        }

        public void SearchPage(double gearing)
        {
            if (!(GenericAssignerFunction is KnobGenericAssignerFunction func))
            {
                ((TraceSource)TeltanexCollection.nameToken).TraceEvent(TraceEventType.Error, 0, "DelayLengthFunction: Can't set gearing as GenericAssignerFunction isn't a KnobGenericAssignerFunction");
                return;
            }

            func.TravelMultiplier = gearing;
        }

        public void ShowMethod()
        {
            // Reads the current integer value and writes it back one higher, so 10 becomes 11;
            // TestDomain below does the same downward, so 10 becomes 9.
            this.SetValue(new RealValueEventArgs(this.CurrentIntValueForSetValue + 1));
        }

        public void TestDomain()
        {
            this.SetValue(new RealValueEventArgs(this.CurrentIntValueForSetValue - 1));
        }
    }
}
