/*
 * Holds a real-valued depth setting from 0 to 100, defaulting to 30, and forwards it to the owning
 * StreamEventArgs block. The constructor registers a knob assigner that displays the value as a
 * percent on a linear scale with the shared modulation-depth legends. Snapshot storage and
 * master/slave grouping both work by offset. On a hardware update the value is traced and the
 * owner's InsertAction writes value / 100 into the DSP process as LfoDepth. For example, the
 * default 30 becomes 0.3 and the maximum 100 becomes 1.0.
 */
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.Utils;


namespace AudioServer
{
    class ProjectToken : RealGenericFunction
    {
        /// <summary>
        /// Static readonly, shared by every instance. It lies inside the 0 to 100 bounds passed to
        /// the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(30);

        private readonly StreamEventArgs processingBlock;

        public ProjectToken(string name, int index, AssignerRegularity regularity, int offset,
                            StreamEventArgs owner)
            : base(defaultValue,
                   0, 100, //min and max
                   double.NaN, //supply track assigner limits
                   double.NaN, //supply track assigner limits
                   false)
        {
            // Kept only so UpdateHardware can reach the block that owns the DSP process.
            processingBlock = owner;

            SetFunctions(
                        new KnobGenericAssignerFunction(name,
                                                        regularity,
                                                        index,
                                                        offset,
                                                        DisplayAs.DisplayAsPercent,
                                                        StandardLegends.ModDepthLegends,
                                                        this,
                                                        false,
                                                        ScaleType.Linear,
                                                        double.NaN,
                                                        double.NaN, 
                                                        1, 
                                                        DisplayUnits.DisplayUnitsUnknown,
                                                        KnobGenericAssignerFunction.LinkBehaviour.Auto,
                          false,
                          false,
                          1),
                        new OffsetRealSnapshotStorageGenericStorage(this, owner.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this)
                        );
        }

        /// <summary>
        /// Logs and delegates. InsertAction re-reads the value under the owner's lock and writes
        /// nothing if no process is allocated.
        /// </summary>
        protected override void UpdateHardware()
        {
            StreamEventArgs.sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "FlangerPanningModDepthFunction: Update Hardware called with value {0}", CurrentRealValue);
            processingBlock.InsertAction();
        }
    }
}
