using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Timers;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.MemoryPool;

namespace PRIRORA.Diagnostics
{
    // This is mainly a container for stacktrace data.
    // This is not a real "stack trace" it is nothing more than the name
    // of the method from where we can get additionally the class type name
	class GroupTree : XmlFileFactory<Dictionary<string,uint>,KeyValuePair<string, uint>>
	{
		private static readonly MemoryPool<GroupTree> POOL = new MemoryPool<GroupTree>( true );

		public static GroupTree GetFromPool()
		{
			return POOL.Get();
		}

        // The method names of this StackFrame within this SamplingProfiler
	    public string[] MethodNames
	    {
            get
            {
                lock (Items)
                {
                    // The keys of a dictionary are already unique, so Distinct changes nothing;
                    // the array is a copy taken under the lock.
                    return this.Items.Keys.Distinct().ToArray();
                }
            }
	    }

		// trace is the method name
	    public void CountCall(string trace)
	    {
            lock (Items)
            {
				uint count;
                if( this.Items.TryGetValue( trace, out count ) )
                {
	                // The count is a uint and wraps to zero after uint.MaxValue calls within one
	                // sample.
	                this.Items[trace] = ++count;
				}
                else
                {
                    this.Items[trace] = 1;
                }
            }
	    }

		// trace is the method name
	    public uint GetCallCount(string trace)
	    {
            lock (Items)
            {
				uint count;
                return this.Items.TryGetValue( trace, out count ) ? count : 0;
            }
	    }

	    public override void Free()
		{
			// Returns this instance to the shared pool; the caller must not use it afterwards.
			POOL.Free(this);
		}


	}

    // This class is taken from SharpDevelop.Profiler.ProfilerControl.SampleProfiler
    // and simplified. We don't need an UI here, but limit our selves to string representation.
    // We also bring in some threading protection.
    sealed class StreamHelper
    {
        private static readonly SeverityTraceSource logger = new SeverityTraceSource("MethodCallFrequencyProfiler");

        private uint _samplingInterval;

        readonly Timer _samplingTimer;
        // Volatile records about sampling. Not persisted.
        readonly List<SolutionService> _samples = new List<SolutionService>();

        // Modified inside the thread take-snapshot-timer_elapsed. Accessed via the UI thread.
        private readonly object _currentFramesLock = new object();
        private GroupTree _currentFrames = GroupTree.GetFromPool();
        private readonly HashSet<string> _methodNames = new HashSet<string>();

        public StreamHelper(uint samplingInterval)
	    {
            this._samplingInterval = samplingInterval;
            // System.Timers.Timer takes the interval in milliseconds, so samplingInterval is in
            // ms.
            this._samplingTimer = new Timer( this._samplingInterval ) {AutoReset = true};
	        this._samplingTimer.Elapsed += this.SamplingTimer_Elapsed;
	    }

        public uint SamplingInterval
	    {
            get
            { 
                return this._samplingInterval; 
            }
            set
            {
                if( this._samplingInterval == value )
                    return;
                this._samplingInterval = value;

                // The timer is stopped and restarted around the interval change so a running
                // sampler continues with the new period.
                bool wasEnabled = this.IsSampling;
                if( wasEnabled )
                    this.Stop();
                this._samplingTimer.Interval = this._samplingInterval;
                if( wasEnabled )
                    this.Start();
            }
	    }

        public bool IsSampling
        {
            get 
            { 
                return this._samplingTimer.Enabled; 
            }
        }

        public bool Start()
        {
            if( this.IsSampling )
                return false;

            this._samplingTimer.Start();
            return true;
        }

        public bool Stop()
        {
            if( !this.IsSampling )
                return false;

            this._samplingTimer.Stop();
            return true;
        }

        public void Clear()
        {
            lock( this._samples )
            {
                // Each sample's frame goes back to the pool before the list is emptied, so no
                // pooled object stays referenced twice.
                foreach( GroupTree frame in this._samples.Select( sample => sample.MethodCalls ) )
                    frame.Free();
                this._samples.Clear();
                lock (this._currentFramesLock)
                {
                    // The current frame is freed and replaced with a fresh pooled one, so later
                    // calls never use the freed instance.
                    this._currentFrames.Free();
                    this._currentFrames = GroupTree.GetFromPool();
                }
            }
            lock( this._methodNames )
            {
                this._methodNames.Clear();
            }          
        }

        // trace is the method name
        public bool RecordCall(string trace)
        {
            // Calls made while sampling is off are dropped and reported with false.
            if( !this.IsSampling )
                return false;

            lock (this._currentFramesLock)
            {
                this._currentFrames.CountCall(trace);
            }

            lock (this._methodNames)
            {
                // The name set keeps every method ever seen across samples, unlike the per-sample
                // counts that TakeSnapshot rotates out.
                if (!this._methodNames.Contains( trace ))
                    this._methodNames.Add( trace );
            }

            return true;
        }

        public string[] MethodNames
        {
            get
            {
                lock( this._methodNames )
                {
                    return this._methodNames.ToArray();
                }
            }
        }

        public Dictionary<DateTime, uint> GetCallHistory( string partialName, out string matchedMethodName )
        {
            // Matches on a substring of the name, and the first match in set order wins when
            // several names contain it.
            var methodName = this.MethodNames.FirstOrDefault( mn => mn.Contains( partialName ) );
            if( methodName == null )
            {
                matchedMethodName = string.Empty;
                // When nothing matches, the out value is an empty string and the result is an
                // empty dictionary.
                return new Dictionary<DateTime, uint>();
            }

            matchedMethodName = methodName;
            // Samples that share a DateTime.Now value are merged, with their counts added
            // together.
            lock( this._samples )
            {
                return this._samples.GroupBy( se => se.Timestamp ).ToDictionary( 
                    g => g.Key, 
                    g => g.Aggregate( 0u, ( total, se ) => total + se.MethodCalls.GetCallCount( methodName ) ) );
            }
        }

        void TakeSnapshot()
        {
            GroupTree frames;

            lock (this._currentFramesLock)
            {
                frames = this._currentFrames;
                // The counting frame is swapped for a fresh pooled one under the lock, so each
                // call lands in exactly one sample.
                this._currentFrames = GroupTree.GetFromPool();
            }

            var solutionService = new SolutionService( DateTime.Now, frames );

            // Runs on the timer thread and appends to the list under the _samples lock.
            lock( this._samples )
            {
                this._samples.Add( solutionService );
            }
        }

		void SamplingTimer_Elapsed( object sender, ElapsedEventArgs e )
        {
            try
            {
                ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
                this.TakeSnapshot();
            }
            catch (Exception ex)
            {
                // Exceptions are only logged here, so one failed snapshot does not stop later
                // ticks.
                logger.TraceEvent(TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
    }
}
