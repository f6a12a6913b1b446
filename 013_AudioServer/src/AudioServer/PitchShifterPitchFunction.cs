/*
 * Holds the pitch shift in semitones, starting at 0.0 with -12.0 and 12.0 passed to the base, and
 * treats it as a whole-semitone part plus a fine part. A companion ".Fine" assigner function
 * stored on the parent displays the fine part. The step, set-semitone and set-fine methods each
 * rewrite one part and keep the other. Every hardware update refreshes the fine display and then
 * has the parent write the pitch to the DSP.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib.Ranges;

namespace AudioServer
{
    internal class PitchShifterPitchFunction : RealGenericFunction
    {
        private static readonly RealValueEventArgs InitialValue = new RealValueEventArgs(0.0);

        private static readonly string[] Paths = { "Ptch", "Pitch" };
        private static readonly string[] ExtendedPaths = { "Fine", "Fine Pitch" };

        private readonly PitchShifterProcessingBlock _parent;
        private readonly IconType _PitchShifterFineAssignerFunction;

        public PitchShifterPitchFunction(string nameToken, int regular,
            AssignerRegularity regularity, int instance, PitchShifterProcessingBlock parent)
            : base(InitialValue, -12.0, 12.0, double.NaN, double.NaN)
        {
            _parent = parent;

            // The fine function is registered on the parent before SetFunctions and refers back to
            // this instance, so UpdateHardware can drive its display.
            _parent.StoreAssignerFunction(_PitchShifterFineAssignerFunction = new IconType(nameToken + ".Fine", regularity, regular, instance, this));
            _PitchShifterFineAssignerFunction.AddLegends(ExtendedPaths);

            SetFunctions(
                new KnobGenericAssignerFunction(
                    nameToken,    
                    regularity,
                    regular,
                    instance,
                    DisplayAs.DisplayAsSemitonePitchInterval,
                    Paths,
                    this,
                    false,
                    ScaleType.Linear,
                    double.NaN,
                    double.NaN,
                    1.0,
                    DisplayUnits.DisplayUnitsUnknown,
                    KnobGenericAssignerFunction.LinkBehaviour.Offset,
                    false,
                    false,
                    1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection),
                new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        public void LoadAspect()
        {
            // Steps up one semitone and keeps the fine part, so 3.3 becomes 4.3; DetachStore below
            // steps down the same way.
            SetValue(new RealValueEventArgs(CurrentRealValue.RealValue + 1.0), false, 
                FunctionNewValueOrigin.Unknown);
        }

        public void DetachStore()
        {
            SetValue(new RealValueEventArgs(CurrentRealValue.RealValue - 1.0), false, 
                FunctionNewValueOrigin.Unknown);
        }

        public double ViewWindow()
        {
            // Math.Round rounds half to even, so 2.5 gives 2 and 3.5 gives 4.
            return Math.Round(CurrentRealValue.RealValue);
        }

        public void TestIcon(int semitones)
        {
            // Replaces the whole semitones and keeps the fine part: at 3.3, TestIcon(5) sets 5.3.
            SetValue(new RealValueEventArgs(semitones + LoadSolution()), false, 
                FunctionNewValueOrigin.Unknown);
        }

        public double LoadSolution()
        {
            // Gives the fine part relative to the nearest semitone, from -0.5 to 0.5: 3.3 gives
            // 0.3, while 3.7 rounds to 4 and gives -0.3.
            return CurrentRealValue.RealValue - ViewWindow();
        }



        public void ClearView(double fineOffset)
        {
            // Keeps the whole semitones and replaces the fine part: at 3.3, ClearView(-0.2) sets
            // 2.8, which still rounds to 3.
            SetValue(new RealValueEventArgs(ViewWindow() + fineOffset), false,
                FunctionNewValueOrigin.Unknown);
        }

        protected override void UpdateHardware()
        {
            PitchShifterProcessingBlock.sessionPosition.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                "PitchShifterPitchFunction: Update Hardware called with value {0}", CurrentRealValue);
            // The fine part is clamped to ±0.499 for display, so a midpoint value such as 2.5,
            // whose fine part is 0.5, shows 0.499.
            _PitchShifterFineAssignerFunction.SendToDisplays(new RealValueEventArgs(RangeLimitHelper.RangeLimit(LoadSolution(), -0.499, 0.499)));
            _parent.OrderDrive();
        }

        private class DatabaseConverter : ISnapshotStorageGenericStorageUpgraderElement
        {
            public void UpgradeMemento(int automationVersion, SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento)
            {
                // Values saved before version 18 are multiplied by 12, so 0.5 becomes 6.0,
                // matching the division by 12 that OrderDrive applies. Mementos that do not hold a
                // RealValueEventArgs are left unchanged.
                if (automationVersion < 18)
                {
                    RealValueEventArgs fractionalSemis = memento.Value as RealValueEventArgs;
                    if (fractionalSemis != null)
                    {
                        memento.Value = new RealValueEventArgs(fractionalSemis.RealValue * 12.0);
                    }
                }
            }

            public void UpgradeComplete(int automationVersion, ISnapshot snapshot, List<UpgradeDowngradeMetadata> upgradeDowngradeMetadata)
            {
            }
        }

        static PitchShifterPitchFunction()
        {
            // One upgrader is registered under "PitchShifterPitch", the name the processing block
            // gives this function, for both the PerRackObject and PerDspRackObject regularities.
            SnapshotStorageGenericStorageUpgrader<DatabaseConverter> databaseConverter = new SnapshotStorageGenericStorageUpgrader<DatabaseConverter>();
            SnapshotStorageGenericStorage.RegisterUpgrader(
               databaseConverter, "PitchShifterPitch", AssignerRegularity.PerRackObject);
            SnapshotStorageGenericStorage.RegisterUpgrader(
               databaseConverter, "PitchShifterPitch", AssignerRegularity.PerDspRackObject);
        }
    }
}
