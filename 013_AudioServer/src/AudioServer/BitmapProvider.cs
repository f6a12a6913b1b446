using System;

namespace AudioServer
{
	/// <summary>
	/// A Cue fire diagnostics.
	/// </summary>
    class BitmapProvider
	{
		/// <summary>
		/// Diagnostics.
		/// </summary>
		public void DisableOutline(  )
		{
			// Every figure is an offset from FireStart, in whatever units the caller stored, so
			// all stamps must come from the same clock.
			Console.WriteLine( "Cue fire stats:" );
			// A stamp that was never set stays zero and prints as minus FireStart, which marks a
			// stage that did not run.
			Console.WriteLine( "  Fire begin @ {0}", FireBegin - FireStart );
			Console.WriteLine( "    Fire requested @ {0}", FireRequested - FireStart );
			Console.WriteLine( "    Auto thread gets fire @ {0}", AutoThreadGetsFire - FireStart );
			Console.WriteLine( "    Auto thread calls fire @ {0}", AutoThreadCallsFire - FireStart );
			Console.WriteLine( "    Stop optimiser starts @ {0}", StopOptimiserStarts - FireStart );
			// The TOOK figure is the end stamp minus the start stamp, for example 1250 - 1200 =
			// 50.
			Console.WriteLine( "    Stop optimiser ends @ {0} (TOOK {1})", StopOptimiserEnds - FireStart,
				StopOptimiserEnds - StopOptimiserStarts );
			Console.WriteLine( "    Wait for auto store starts @ {0}", WaitForAutoStoreStarts - FireStart );
            Console.WriteLine( "    Wait for auto store ends @ {0} (TOOK {1})", WaitForAutoStoreEnds - FireStart,
				WaitForAutoStoreEnds - WaitForAutoStoreStarts );
			Console.WriteLine( "    Fire cue starts @ {0}", FireCueStarts - FireStart );
			Console.WriteLine( "    Initiate fire gets fire @ {0}", InitiateFireGetsFire - FireStart );
			Console.WriteLine( "      Roll up starts @ {0}", RollUpStarts - FireStart );
			Console.WriteLine( "      Roll up ends @ {0} (TOOK {1})", RollUpEnds - FireStart,
				RollUpEnds - RollUpStarts );
			Console.WriteLine( "      Check filter starts @ {0}", BeforeCheckFilter - FireStart );
			Console.WriteLine( "        Reapply starts @ {0}", BeforeApplyFilter - FireStart );
            // Reapply is nested inside check filter, so its TOOK is part of the check filter TOOK
            // printed next.
            Console.WriteLine( "        Reapply ends @ {0} (TOOK {1})", AfterApplyFilter - FireStart,
				AfterApplyFilter - BeforeApplyFilter );
			Console.WriteLine( "      Check filter ends @ {0} (TOOK {1})", AfterCheckFilter - FireStart,
				AfterCheckFilter - BeforeCheckFilter );
			Console.WriteLine( "    Initiate fire calls snapFire @ {0}", InitiateFireCallsSnapFire - FireStart );
			// This TOOK is the gap since InitiateFireCallsSnapFire, not a start and end pair of
			// one stage.
			Console.WriteLine( "    Fire as current gets fire @ {0} (TOOK {1})", FireAsCurrentGetsFire - FireStart,
				FireAsCurrentGetsFire - InitiateFireCallsSnapFire );
			// This TOOK is measured from FireAsCurrentGetsFire, the stamp printed just above.
			Console.WriteLine( "    Fire as current requested @ {0} (TOOK {1})", FireAsCurrentRequested - FireStart,
				FireAsCurrentRequested - FireAsCurrentGetsFire );
			Console.WriteLine( "    Fire cue ends @ {0}", FireCueEnds - FireStart );
			// This TOOK measures the handover from FireAsCurrentRequested to the snap thread.
			Console.WriteLine( "    Snap thread gets fire @ {0} (TOOK {1})", SnapThreadGetsFire - FireStart,
				SnapThreadGetsFire - FireAsCurrentRequested );
			// The stages indented under this line run inside the actual fire, so their TOOK values
			// add up to at most the actual fire TOOK.
			Console.WriteLine( "      Actual fire begins @ {0}", ActualFireBegins - FireStart );
			Console.WriteLine( "        All prep starts @ {0}", AllPrepStarts - FireStart );
			Console.WriteLine( "        All prep ends @ {0} (TOOK {1})", AllPrepEnds - FireStart,
				AllPrepEnds - AllPrepStarts );
			Console.WriteLine( "        Merge change starts @ {0}", MergeChangeStarts - FireStart );
			Console.WriteLine( "        Merge change ends @ {0} (TOOK {1})", MergeChangeEnds - FireStart,
				MergeChangeEnds - MergeChangeStarts );
			Console.WriteLine( "        Inject starts @ {0}", InjectStarts - FireStart );
			Console.WriteLine( "        Inject ends @ {0} (TOOK {1})", InjectEnds - FireStart, InjectEnds - InjectStarts );
			Console.WriteLine( "        Fire work starts @ {0}", FireWorkStarts - FireStart );
			Console.WriteLine( "        Fire work ends @ {0} (TOOK {1})", FireWorkEnds - FireStart,
				FireWorkEnds - FireWorkStarts );
			Console.WriteLine( "        All clear and set starts @ {0}", AllClearAndSetStarts - FireStart );
            Console.WriteLine( "        All clear and set ends @ {0} (TOOK {1})", AllClearAndSetEnds - FireStart,
				AllClearAndSetEnds - AllClearAndSetStarts );
			// This TOOK spans from ActualFireBegins to ActualFireEnds and takes in all of the
			// prep, merge, inject, fire work and clear stages.
			Console.WriteLine( "      Actual fire ends @ {0} (TOOK {1})", ActualFireEnds - FireStart,
				ActualFireEnds - ActualFireBegins );
			Console.WriteLine( "    Snap thread completes fire @ {0}", SnapThreadCompletesFire - FireStart );
			// Printed in the order the stages happen, not sorted by value, so a stamp that is out
			// of order shows as a smaller offset than the one above it.
			Console.WriteLine( "    Callback to cue manager @ {0}", CallbackToCueMan - FireStart );
		}

		/// <summary>
		/// Gets or sets the fire start.
		/// </summary>
		/// <value>
		/// The fire start.
		/// </value>
		public long FireStart { get; set; }

		/// <summary>
		/// Gets or sets the fire begin.
		/// </summary>
		/// <value>
		/// The fire begin.
		/// </value>
		public long FireBegin { get; set; }

		/// <summary>
		/// Gets or sets the fire requested.
		/// </summary>
		/// <value>
		/// The fire requested.
		/// </value>
		public long FireRequested { get; set; }

		/// <summary>
		/// Gets or sets the auto thread gets fire.
		/// </summary>
		/// <value>
		/// The auto thread gets fire.
		/// </value>
		public long AutoThreadGetsFire { get; set; }

		/// <summary>
		/// Gets or sets the auto thread calls fire.
		/// </summary>
		/// <value>
		/// The auto thread calls fire.
		/// </value>
		public long AutoThreadCallsFire { get; set; }

		/// <summary>
		/// Gets or sets the stop optimiser starts.
		/// </summary>
		/// <value>
		/// The stop optimiser starts.
		/// </value>
		public long StopOptimiserStarts { get; set; }

		/// <summary>
		/// Gets or sets the stop optimiser ends.
		/// </summary>
		/// <value>
		/// The stop optimiser ends.
		/// </value>
		public long StopOptimiserEnds { get; set; }

		/// <summary>
		/// Gets or sets the wait for automatic store starts.
		/// </summary>
		/// <value>
		/// The wait for automatic store starts.
		/// </value>
		public long WaitForAutoStoreStarts { get; set; }

		/// <summary>
		/// Gets or sets the wait for automatic store ends.
		/// </summary>
		/// <value>
		/// The wait for automatic store ends.
		/// </value>
		public long WaitForAutoStoreEnds { get; set; }

		/// <summary>
		/// Gets or sets the fire cue starts.
		/// </summary>
		/// <value>
		/// The fire cue starts.
		/// </value>
		public long FireCueStarts { get; set; }

		/// <summary>
		/// Gets or sets the fire cue ends.
		/// </summary>
		/// <value>
		/// The fire cue ends.
		/// </value>
		public long FireCueEnds { get; set; }

		/// <summary>
		/// Gets or sets the initiate fire gets fire.
		/// </summary>
		/// <value>
		/// The initiate fire gets fire.
		/// </value>
		public long InitiateFireGetsFire { get; set; }

		/// <summary>
		/// Gets or sets the initiate fire calls snap fire.
		/// </summary>
		/// <value>
		/// The initiate fire calls snap fire.
		/// </value>
		public long InitiateFireCallsSnapFire { get; set; }

		/// <summary>
		/// Gets or sets the before check filter.
		/// </summary>
		/// <value>
		/// The before check filter.
		/// </value>
		public long BeforeCheckFilter { get; set; }

		/// <summary>
		/// Gets or sets the after check filter.
		/// </summary>
		/// <value>
		/// The after check filter.
		/// </value>
		public long AfterCheckFilter { get; set; }

		/// <summary>
		/// Gets or sets the before apply filter.
		/// </summary>
		/// <value>
		/// The before apply filter.
		/// </value>
		public long BeforeApplyFilter { get; set; }

		/// <summary>
		/// Gets or sets the after apply filter.
		/// </summary>
		/// <value>
		/// The after apply filter.
		/// </value>
		public long AfterApplyFilter { get; set; }

		/// <summary>
		/// Gets or sets the roll up starts.
		/// </summary>
		/// <value>
		/// The roll up starts.
		/// </value>
		public long RollUpStarts { get; set; }

		/// <summary>
		/// Gets or sets the roll up ends.
		/// </summary>
		/// <value>
		/// The roll up ends.
		/// </value>
		public long RollUpEnds { get; set; }

		/// <summary>
		/// Gets or sets the fire as current gets fire.
		/// </summary>
		/// <value>
		/// The fire as current gets fire.
		/// </value>
		public long FireAsCurrentGetsFire { get; set; }

		/// <summary>
		/// Gets or sets the fire as current requested.
		/// </summary>
		/// <value>
		/// The fire as current requested.
		/// </value>
		public long FireAsCurrentRequested { get; set; }

		/// <summary>
		/// Gets or sets the snap thread gets fire.
		/// </summary>
		/// <value>
		/// The snap thread gets fire.
		/// </value>
		public long SnapThreadGetsFire { get; set; }

		/// <summary>
		/// Gets or sets the actual fire begins.
		/// </summary>
		/// <value>
		/// The actual fire begins.
		/// </value>
		public long ActualFireBegins { get; set; }

		/// <summary>
		/// Gets or sets the all prep starts.
		/// </summary>
		/// <value>
		/// The all prep starts.
		/// </value>
		public long AllPrepStarts { get; set; }

		/// <summary>
		/// Gets or sets the all prep ends.
		/// </summary>
		/// <value>
		/// The all prep ends.
		/// </value>
		public long AllPrepEnds { get; set; }

		/// <summary>
		/// Gets or sets the merge change starts.
		/// </summary>
		/// <value>
		/// The merge change starts.
		/// </value>
		public long MergeChangeStarts { get; set; }

		/// <summary>
		/// Gets or sets the merge change ends.
		/// </summary>
		/// <value>
		/// The merge change ends.
		/// </value>
		public long MergeChangeEnds { get; set; }

		/// <summary>
		/// Gets or sets the inject starts.
		/// </summary>
		/// <value>
		/// The inject starts.
		/// </value>
		public long InjectStarts { get; set; }

		/// <summary>
		/// Gets or sets the inject ends.
		/// </summary>
		/// <value>
		/// The inject ends.
		/// </value>
		public long InjectEnds { get; set; }

		/// <summary>
		/// Gets or sets the fire work starts.
		/// </summary>
		/// <value>
		/// The fire work starts.
		/// </value>
		public long FireWorkStarts { get; set; }

		/// <summary>
		/// Gets or sets the fire work ends.
		/// </summary>
		/// <value>
		/// The fire work ends.
		/// </value>
		public long FireWorkEnds { get; set; }

		/// <summary>
		/// Gets or sets the all clear and set starts.
		/// </summary>
		/// <value>
		/// The all clear and set starts.
		/// </value>
		public long AllClearAndSetStarts { get; set; }

		/// <summary>
		/// Gets or sets the all clear and set ends.
		/// </summary>
		/// <value>
		/// The all clear and set ends.
		/// </value>
		public long AllClearAndSetEnds { get; set; }

		/// <summary>
		/// Gets or sets the actual fire ends.
		/// </summary>
		/// <value>
		/// The actual fire ends.
		/// </value>
		public long ActualFireEnds { get; set; }

		/// <summary>
		/// Gets or sets the snap thread completes fire.
		/// </summary>
		/// <value>
		/// The snap thread completes fire.
		/// </value>
		public long SnapThreadCompletesFire { get; set; }

		/// <summary>
		/// Gets or sets the callback to cue manager.
		/// </summary>
		/// <value>
		/// The callback to cue manager.
		/// </value>
		public long CallbackToCueMan { get; set; }
	}
}
