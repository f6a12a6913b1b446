/*
 * Records timestamps taken at successive stages of firing a cue and prints them as a report. It
 * also declares a minimal assigner function whose constructor fills in fixed settings.
 * ServerOptions is filled by setting one property per stage, and DisplayOptions then prints every
 * stage as an offset from FireStart, with a duration for each start and end pair. PluginAttribute
 * passes its name, regularity and range to the AssignerFunction base and handles input with an
 * empty override.
 */
namespace AudioServer
{
    using System;

    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Each property holds a raw long timestamp, and the class never reads a clock itself. The
    /// caller must set FireStart and every stage value from the same time source for the
    /// differences to mean anything. Unset properties stay 0, so a stage that was never recorded
    /// prints as minus FireStart.
    /// </summary>
    internal class ServerOptions
    {
        /// <summary>
        /// Reference point for the report: every printed offset subtracts this value, so a stage
        /// recorded at the same moment prints as 0.
        /// </summary>
        public long FireStart { get; set; }
        public long FireBegin { get; set; }
        public long FireRequested { get; set; }
        public long AutoThreadGetsFire { get; set; }
        public long AutoThreadCallsFire { get; set; }
        public long StopOptimiserStarts { get; set; }
        public long StopOptimiserEnds { get; set; }
        public long WaitForAutoStoreStarts { get; set; }
        public long WaitForAutoStoreEnds { get; set; }
        public long FireCueStarts { get; set; }
        public long FireCueEnds { get; set; }
        public long InitiateFireGetsFire { get; set; }
        public long InitiateFireCallsSnapFire { get; set; }
        public long BeforeCheckFilter { get; set; }
        public long AfterCheckFilter { get; set; }
        public long BeforeApplyFilter { get; set; }
        public long AfterApplyFilter { get; set; }
        public long RollUpStarts { get; set; }
        public long RollUpEnds { get; set; }
        public long FireAsCurrentGetsFire { get; set; }
        public long FireAsCurrentRequested { get; set; }
        public long SnapThreadGetsFire { get; set; }
        public long ActualFireBegins { get; set; }
        public long AllPrepStarts { get; set; }
        public long AllPrepEnds { get; set; }
        public long MergeChangeStarts { get; set; }
        public long MergeChangeEnds { get; set; }
        public long InjectStarts { get; set; }
        public long InjectEnds { get; set; }
        public long FireWorkStarts { get; set; }
        public long FireWorkEnds { get; set; }
        public long AllClearAndSetStarts { get; set; }
        public long AllClearAndSetEnds { get; set; }
        public long ActualFireEnds { get; set; }
        public long SnapThreadCompletesFire { get; set; }
        public long CallbackToCueMan { get; set; }

        /// <summary>
        /// Prints one line per stage in nesting order, with indentation showing which steps run
        /// inside which. For example, FireStart 1000, RollUpStarts 1040 and RollUpEnds 1100 print
        /// "Roll up starts @ 40" and "Roll up ends @ 100 (TOOK 60)".
        /// </summary>
        public void DisplayOptions()
        {
            Console.WriteLine("Cue fire stats:");
            Console.WriteLine("  Fire begin @ {0}", FireBegin - FireStart);
            Console.WriteLine("    Fire requested @ {0}", FireRequested - FireStart);
            Console.WriteLine("    Auto thread gets fire @ {0}", AutoThreadGetsFire - FireStart);
            Console.WriteLine("    Auto thread calls fire @ {0}", AutoThreadCallsFire - FireStart);
            Console.WriteLine("    Stop optimiser starts @ {0}", StopOptimiserStarts - FireStart);
            Console.WriteLine("    Stop optimiser ends @ {0} (TOOK {1})", StopOptimiserEnds - FireStart, StopOptimiserEnds - StopOptimiserStarts);
            Console.WriteLine("    Wait for auto store starts @ {0}", WaitForAutoStoreStarts - FireStart);
            Console.WriteLine("    Wait for auto store ends @ {0} (TOOK {1})", WaitForAutoStoreEnds - FireStart, WaitForAutoStoreEnds - WaitForAutoStoreStarts);
            Console.WriteLine("    Fire cue starts @ {0}", FireCueStarts - FireStart);
            Console.WriteLine("    Initiate fire gets fire @ {0}", InitiateFireGetsFire - FireStart);
            Console.WriteLine("      Roll up starts @ {0}", RollUpStarts - FireStart);
            Console.WriteLine("      Roll up ends @ {0} (TOOK {1})", RollUpEnds - FireStart, RollUpEnds - RollUpStarts);
            // The reapply lines are printed between the check filter start and end, so the check
            // filter duration includes the reapply duration.
            Console.WriteLine("      Check filter starts @ {0}", BeforeCheckFilter - FireStart);
            Console.WriteLine("        Reapply starts @ {0}", BeforeApplyFilter - FireStart);
            Console.WriteLine("        Reapply ends @ {0} (TOOK {1})", AfterApplyFilter - FireStart, AfterApplyFilter - BeforeApplyFilter);
            Console.WriteLine("      Check filter ends @ {0} (TOOK {1})", AfterCheckFilter - FireStart, AfterCheckFilter - BeforeCheckFilter);
            Console.WriteLine("    Initiate fire calls snapFire @ {0}", InitiateFireCallsSnapFire - FireStart);
            // Here TOOK is the gap since the preceding stage, InitiateFireCallsSnapFire, not a
            // start and end pair. The fire-as-current-requested and snap-thread-gets-fire lines
            // chain the same way from their own preceding stage.
            Console.WriteLine("    Fire as current gets fire @ {0} (TOOK {1})", FireAsCurrentGetsFire - FireStart, FireAsCurrentGetsFire - InitiateFireCallsSnapFire);
            Console.WriteLine("    Fire as current requested @ {0} (TOOK {1})", FireAsCurrentRequested - FireStart, FireAsCurrentRequested - FireAsCurrentGetsFire);
            // FireCueStarts and FireCueEnds are printed only as offsets; no duration is computed
            // for this pair.
            Console.WriteLine("    Fire cue ends @ {0}", FireCueEnds - FireStart);
            Console.WriteLine("    Snap thread gets fire @ {0} (TOOK {1})", SnapThreadGetsFire - FireStart, SnapThreadGetsFire - FireAsCurrentRequested);
            Console.WriteLine("      Actual fire begins @ {0}", ActualFireBegins - FireStart);
            Console.WriteLine("        All prep starts @ {0}", AllPrepStarts - FireStart);
            Console.WriteLine("        All prep ends @ {0} (TOOK {1})", AllPrepEnds - FireStart, AllPrepEnds - AllPrepStarts);
            Console.WriteLine("        Merge change starts @ {0}", MergeChangeStarts - FireStart);
            Console.WriteLine("        Merge change ends @ {0} (TOOK {1})", MergeChangeEnds - FireStart, MergeChangeEnds - MergeChangeStarts);
            Console.WriteLine("        Inject starts @ {0}", InjectStarts - FireStart);
            Console.WriteLine("        Inject ends @ {0} (TOOK {1})", InjectEnds - FireStart, InjectEnds - InjectStarts);
            Console.WriteLine("        Fire work starts @ {0}", FireWorkStarts - FireStart);
            Console.WriteLine("        Fire work ends @ {0} (TOOK {1})", FireWorkEnds - FireStart, FireWorkEnds - FireWorkStarts);
            Console.WriteLine("        All clear and set starts @ {0}", AllClearAndSetStarts - FireStart);
            Console.WriteLine("        All clear and set ends @ {0} (TOOK {1})", AllClearAndSetEnds - FireStart, AllClearAndSetEnds - AllClearAndSetStarts);
            Console.WriteLine("      Actual fire ends @ {0} (TOOK {1})", ActualFireEnds - FireStart, ActualFireEnds - ActualFireBegins);
            Console.WriteLine("    Snap thread completes fire @ {0}", SnapThreadCompletesFire - FireStart);
            Console.WriteLine("    Callback to cue manager @ {0}", CallbackToCueMan - FireStart);
        }
    }

    /// <summary>
    /// Assigner Function implementation template
    /// </summary>
    internal class PluginAttribute : AssignerFunction
    {
        #region Construction

        /// <summary>
        /// Forwards name, regularity and the min to max range to the base and fixes every other
        /// argument: integer display, input and output marked valid, unknown units, orange LED
        /// colour, a null argument and a true flag.
        /// </summary>
        public PluginAttribute(string name, AssignerRegularity regularity, int min, int max)
            : base(name, regularity, min, max, DisplayAs.DisplayAsInt, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.Orange, true)
        {
        }

        #endregion

        #region Input

        /// <summary>
        /// Empty override: values arriving here are accepted and nothing in this class changes in
        /// response.
        /// </summary>
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
        }

        #endregion

    }
}
