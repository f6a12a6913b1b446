/*
 * Counts calls per method name in time buckets. While the sampling timer runs, RecordCall
 * increments the current MethodCallCounts and remembers the name. On each tick, the timer thread
 * swaps in a freshly allocated counts object and stores the old one with the current time as a
 * MethodCallSample. GetCallCounts picks the first known name that contains a fragment and returns
 * its count for each sample time. Separate locks guard the samples list, the current-counts
 * reference and the known-name set. Clear takes the samples lock before currentCountsLock, and it
 * returns every counts object it discards to the pool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
	internal sealed class MethodCallFrequencyProfiler
	{
		private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "MethodCallFrequencyProfiler" );

		private uint samplingIntervalMs;

		private readonly Timer samplingTimer;

		private readonly List<MethodCallSample> samples = new List<MethodCallSample>();

		private readonly object currentCountsLock = new object();

		private MethodCallCounts currentCounts = MethodCallCounts.Allocate();

		private readonly HashSet<string> knownMethods = new HashSet<string>();

		public MethodCallFrequencyProfiler( uint samplingIntervalMs )
		{
			this.samplingIntervalMs = samplingIntervalMs;
			// Elapsed is hooked only here, so Start and Stop just toggle the timer.
			samplingTimer = new Timer( this.samplingIntervalMs ) { AutoReset = true };
			samplingTimer.Elapsed += OnSamplingTimerElapsed;
		}

		public uint SamplingIntervalMs
		{
			get
			{
				return samplingIntervalMs;
			}
			set
			{
				if( samplingIntervalMs == value )
					return;

				samplingIntervalMs = value;

				// The timer is stopped around the interval change and restarted afterwards, so a
				// running profiler stays running.
				bool wasRunning = IsRunning;
				if( wasRunning )
					Stop();
				samplingTimer.Interval = samplingIntervalMs;
				if( wasRunning )
					Start();
			}
		}

		public bool IsRunning
		{
			get
			{
				return samplingTimer.Enabled;
			}
		}

		public bool Start()
		{
			// Start and Stop return false when the timer is already in the requested state.
			if( IsRunning )
				return false;
			samplingTimer.Start();
			return true;
		}

		public bool Stop()
		{
			if( !IsRunning )
				return false;
			samplingTimer.Stop();
			return true;
		}

		public void Clear()
		{
			lock( samples )
			{
				// Each stored counts object goes back to the pool before the list is emptied.
				foreach( MethodCallCounts counts in samples.Select( sample => sample.MethodCalls ) )
					counts.Free();

				samples.Clear();

				// The current counts are freed and replaced, so later increments land in a fresh
				// instance.
				lock( currentCountsLock )
				{
					currentCounts.Free();
					currentCounts = MethodCallCounts.Allocate();
				}
			}

			lock( knownMethods )
				knownMethods.Clear();
		}

		public bool RecordCall( string methodName )
		{
			// Calls made while stopped are not counted; the false return tells the caller so.
			if( !IsRunning )
				return false;

			lock( currentCountsLock )
				currentCounts.Increment( methodName );

			lock( knownMethods )
			{
				if( !knownMethods.Contains( methodName ) )
					knownMethods.Add( methodName );
			}

			return true;
		}

		public string[] MethodNames
		{
			get
			{
				lock( knownMethods )
					return knownMethods.ToArray();
			}
		}

		public Dictionary<DateTime, uint> GetCallCounts( string partialName, out string matchedName )
		{
			// Matching is by substring over an unordered set, so when several names contain the
			// fragment, which one wins is not fixed. For example, "Load" matches both "LoadData"
			// and "Reload".
			string name = MethodNames.FirstOrDefault( methodName => methodName.Contains( partialName ) );
			if( name == null )
			{
				// With no match, the name comes back empty along with an empty dictionary.
				matchedName = String.Empty;
				return new Dictionary<DateTime, uint>();
			}

			matchedName = name;
			// Reads samples under its lock so the timer thread cannot add to it meanwhile; samples
			// that share a timestamp are merged, with their counts added together.
			lock( samples )
				return samples.GroupBy( sample => sample.Timestamp )
					.ToDictionary( group => group.Key, group => group.Aggregate( 0u, ( total, sample ) => total + sample.MethodCalls.GetCount( name ) ) );
		}

		private void TakeSample()
		{
			MethodCallCounts counts;
			lock( currentCountsLock )
			{
				// The swap happens under the same lock RecordCall increments under, so no
				// increment lands in the object being stored.
				counts = currentCounts;
				currentCounts = MethodCallCounts.Allocate();
			}

			// The timestamp is taken after the swap; two samples can share a DateTime value, and
			// GetCallCounts adds those together.
			var sample = new MethodCallSample( DateTime.Now, counts );
			lock( samples )
				samples.Add( sample );
		}

		private void OnSamplingTimerElapsed( object sender, ElapsedEventArgs e )
		{
			try
			{
				ThreadManager.AddAndSetDebugName( "MethodCallFreq.SamplingTimerElapsed" );

				TakeSample();
			}
			catch( Exception ex )
			{
				// Errors are traced and swallowed, so the timer keeps sampling.
				traceSource.TraceEvent( System.Diagnostics.TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex );
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		}
	}
}
