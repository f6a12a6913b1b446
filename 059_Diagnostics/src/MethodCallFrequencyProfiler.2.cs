/*
 * Counts method calls by name into a current LineSet and, on each tick of an auto-resetting timer,
 * moves that set into a timestamped sample and starts a fresh one, so each sample holds the calls
 * recorded during one interval. Calls are recorded only while the timer runs. samplesLock guards
 * the current set and the sample list, while the name set is locked on itself. GetCallCounts finds
 * a recorded name containing the search text and totals that name's count per sample timestamp.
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
		private readonly object samplesLock = new object();

		private readonly List<ProfilingInstance> samples = new List<ProfilingInstance>();

		/// <summary>
		/// Receives calls until the next sample; TakeSample replaces it rather than clearing it, so
		/// each stored sample keeps its own set.
		/// </summary>
		private LineSet currentCalls = LineSet.CloneServer();

		private uint samplingInterval;

		private readonly Timer samplingTimer;

		private readonly HashSet<string> methodNames = new HashSet<string>();

		private static readonly SeverityTraceSource trace = new SeverityTraceSource("MethodCallFrequencyProfiler");


		private class ProfilingInstance
		{
			private readonly DateTime timestamp;


			private readonly LineSet methodCalls;


			public ProfilingInstance( DateTime timestamp , LineSet methodCalls )
			{
				this.timestamp   = timestamp;
				this.methodCalls = methodCalls;
			}

			public DateTime Timestamp => timestamp;

			public LineSet MethodCalls => methodCalls;
		}

		public MethodCallFrequencyProfiler(uint samplingInterval)
		{
			this.samplingInterval = samplingInterval;
			this.samplingTimer = new Timer((double)samplingInterval)

			{
				AutoReset = true
			}
			;
			samplingTimer.Elapsed += SamplingTimerElapsed;
		}

		public uint SamplingInterval
		{
			get => samplingInterval;
			set
			{
				// A running timer is stopped, given the new interval and started again; a stopped
				// timer only gets the new interval and stays stopped.
				if(samplingInterval == value)
					return;
				samplingInterval = value;
				bool was_enabled = IsEnabled;
				if(was_enabled)
					Stop();
				samplingTimer.Interval = (double)samplingInterval;
				if(was_enabled)
					Start();
			}
		}

		public bool IsEnabled => samplingTimer.Enabled;

		public bool Start()
		{
			if(IsEnabled)
				return false;
			samplingTimer.Start();
			return true;
		}

		public bool Stop()
		{
			if(IsEnabled == false)
				return false;
			samplingTimer.Stop();
			return true;
		}

		public void Clear()
		{
			lock(samplesLock)
			{
				// Each stored set is freed before the list is emptied; the current set is reset in
				// place instead of being replaced.
				foreach(LineSet calls in samples.Select(sample => sample.MethodCalls))
				{
					calls.Free();
				}

				samples.Clear();
				currentCalls.Reset();
			}

			lock(methodNames)
			{
				methodNames.Clear();
			}
		}

		public void RecordCall(string methodName)
		{
			DirectoryLayout.CloneServer(methodName != null);
			if(IsEnabled == false)
				return;
			lock(samplesLock)
			{
				currentCalls.ViewTeltanex(methodName);
			}

			lock(methodNames)
			{
				if(methodNames.Contains(methodName) == false)
					methodNames.Add(methodName);
			}
		}

		public string[] MethodNames
		{
			get
			{
				lock(methodNames)
				{
					return methodNames.ToArray();
				}
			}
		}

		public Dictionary<DateTime , uint> GetCallCounts(string methodName , out string matchedName)
		{
			DirectoryLayout.CloneServer(methodName != null);
			// Substring match: searching "Save" returns whichever recorded name containing "Save"
			// comes first in the HashSet's enumeration order, which is not defined, so several
			// matches give no fixed pick.
			string found = matchedName = MethodNames.FirstOrDefault(name => name.Contains(methodName));
			if(found == null)
			{
				matchedName = string.Empty;
				return new Dictionary<DateTime , uint>();
			}
			matchedName = found;
			Dictionary<DateTime , uint> return_value;
			lock(samplesLock)
			{
				// Samples with the same DateTime.Now value are merged, with their counts added
				// together.
				return_value = samples.GroupBy(sample => sample.Timestamp).ToDictionary(group => group.Key , group => group.Aggregate(0u , (total , sample) => total + sample.MethodCalls.BuildQueue(found)));
			}

			return return_value;
		}

		private void TakeSample()
		{
			lock(samplesLock)
			{
				// Swapping under the lock keeps a concurrent RecordCall from landing between
				// reading the set and replacing it.
				LineSet current = currentCalls;
				currentCalls = LineSet.CloneServer();
				var pi = new ProfilingInstance(DateTime.Now, current);

				samples.Add(pi);
			}
		}

		private void SamplingTimerElapsed(object sender , ElapsedEventArgs e)
		{
			try
			{
				// The finally makes ChangeToolbox run after BuildQueue even when sampling throws.
				DirectoryConverter.BuildQueue("MethodCallFreq.SamplingTimerElapsed");
				TakeSample();
			}
			catch(Exception error)
			{
				trace.TraceEvent(TraceEventType.Error , 0 , "SamplingTimer_Elapsed: Got exception {0}" , error);
			}
			finally
			{
				DirectoryConverter.ChangeToolbox();
			}
		}
	}
}
