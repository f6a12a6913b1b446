/*
 * Counts how often named methods are called and splits those counts into time-stamped samples.
 * MethodCallCounts is a pooled map from method name to count, guarded by a lock. While its timer
 * runs, MethodCallFrequencyProfiler records each call into the current MethodCallCounts. Each tick
 * swaps in a fresh pooled instance and stores the filled one with the time. GetSamplesForMethod
 * returns per-timestamp counts for the first recorded name that contains a given fragment, and
 * ClearSamples returns the stored instances to the pool and forgets all names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

#pragma warning disable 1591

namespace PRIRORA.Diagnostics
{
   internal class MethodCallCounts : PRIRORA.UtilsLib.MemoryPool.IMemoryPoolable
   {
      /// <summary>
      /// A single pool shared by every profiler; Allocate takes an instance from it and Free hands
      /// one back.
      /// </summary>
      private static readonly PRIRORA.UtilsLib.MemoryPool.MemoryPool<MethodCallCounts> s_pool =
         new PRIRORA.UtilsLib.MemoryPool.MemoryPool<MethodCallCounts>(true);

      public static MethodCallCounts Allocate()
      {
         return s_pool.Get();
      }

      public string[] MethodNames
      {
         get
         {
            // Dictionary keys are already unique, so Distinct leaves them unchanged; the array is
            // a copy taken under the lock.
            lock(m_facesWithCount)
               return m_facesWithCount.Keys.Distinct().ToArray();
         }
      }

      public void AddCall(string methodName)
      {
         lock(m_facesWithCount)
         {
            uint currentCount;
            // The first call for a name stores 1 and later calls add one, so three calls leave 3;
            // in the default unchecked context the uint wraps to 0 after 4294967295.
            if(m_facesWithCount.TryGetValue(methodName, out currentCount))
            {                
               m_facesWithCount[methodName] = ++currentCount;
            }
            else
            {
               m_facesWithCount[methodName] = 1;
            }
         }
      }

      public uint GetCallCount(string methodName)
      {
         lock(m_facesWithCount)
         {
            uint nTest;
            if(m_facesWithCount.TryGetValue(methodName, out nTest))
               return nTest;
            // A name that was never recorded reports 0, the same as a zero count.
            return 0;
         }
      }

      private readonly Dictionary<string, uint> m_facesWithCount = new Dictionary<string, uint>();

      public void Reset()
      {
         m_facesWithCount.Clear();
      }

      public void Free()
      {
         // Hands this instance back to the shared pool for a later Allocate.
         s_pool.Free(this);
      }
   }

   /// <summary>
   /// Class for performing method call frequency profiling.
   /// </summary>
   internal sealed class MethodCallFrequencyProfiler
   {
      private class Sample
      {
         private readonly DateTime m_timestamp;
         private readonly MethodCallCounts m_methodCalls;

         public Sample(DateTime timestamp, MethodCallCounts methodCalls)
         {
            m_timestamp = timestamp;
            m_methodCalls = methodCalls;
         }

         public DateTime Timestamp
         {
            get { return m_timestamp; }
         }

         public MethodCallCounts MethodCalls
         {
            get { return m_methodCalls; }
         }
      }

      private uint m_nSampleIntervalMs;
      private readonly System.Timers.Timer m_samplingTimer;
      private readonly object m_samplesLock = new object();
      private readonly System.Collections.Generic.List<Sample> m_samples = 
         new System.Collections.Generic.List<Sample>();

      /// <summary>
      /// Collects calls between ticks; TakeSample replaces it under m_samplesLock.
      /// </summary>
      private MethodCallCounts m_currentMethodCalls = MethodCallCounts.Allocate();

      public MethodCallFrequencyProfiler(uint sampleIntervalMs)
      {
         m_nSampleIntervalMs = sampleIntervalMs;
         m_samplingTimer = new System.Timers.Timer(m_nSampleIntervalMs)
         {
            AutoReset = true
         };
         // The timer is created stopped and starts only through StartSampling.
         m_samplingTimer.Elapsed += SamplingTimer_Elapsed;
      }
      private readonly System.Collections.Generic.HashSet<string> m_methodCallHandles = 
         new System.Collections.Generic.HashSet<string>();

      /// <summary>
      /// Sample Interval in milliseconds.
      /// </summary>
      public uint SampleIntervalMs
      {
         get { return m_nSampleIntervalMs; }
         set
         {
            if(m_nSampleIntervalMs == value)
               return;

            m_nSampleIntervalMs = value;
            // The timer is stopped and restarted around the interval change only if it was
            // running, so a stopped profiler stays stopped.
            bool bSamplingActive = IsSampling;
            if(bSamplingActive)
               StopSampling();

            m_samplingTimer.Interval = m_nSampleIntervalMs;

            if(bSamplingActive)
               StartSampling();
         }
      }

      /// <summary>
      /// Determines whether sampling is running.
      /// </summary>
      public bool IsSampling
      {
         get { return m_samplingTimer.Enabled; }
      }

      /// <summary>
      /// Starts sampling.
      /// </summary>
      /// <returns>Returns true if sampling was started; false if it was already running.</returns>
      public bool StartSampling()
      {
         if(IsSampling)
            return false;

         m_samplingTimer.Start();
         return true;
      }

      /// <summary>
      /// Stops sampling.
      /// </summary>
      /// <returns>Returns true if sampling had been running.</returns>
      public bool StopSampling()
      {
         if(!IsSampling)
            return false;

         m_samplingTimer.Stop();
         return true;
      }

      /// <summary>
      /// Clears all current samples.
      /// </summary>
      public void ClearSamples()
      {
         lock(m_samplesLock)
         {
            foreach(var itr in m_samples.Select(sample => sample.MethodCalls))
            {
               itr.Free();
            }
            m_samples.Clear();
            m_currentMethodCalls.Reset();
         }

         // Now reset the set of method calls seen to date
         lock(m_methodCallHandles)
         {
            m_methodCallHandles.Clear();
         }
      }

      public void RecordMethodCall([NotNull] string methodName)
      {
         PriroraAssert.Assert(methodName != null);

         // Calls made while sampling is stopped are neither counted nor added to
         // MethodCallHandles.
         if(!IsSampling)
            return;

         lock(m_samplesLock)
         {
            m_currentMethodCalls.AddCall(methodName);
         }
         
         // If we didn't already know about the method call then update the cache of method calls
         // seen to date.
         lock(m_methodCallHandles)
         {
            if(!m_methodCallHandles.Contains(methodName))
               m_methodCallHandles.Add(methodName);
         }
      }

      public string[] MethodCallHandles
      {
         get
         {
            lock(m_methodCallHandles)
               return m_methodCallHandles.ToArray();
         }
      }

      public System.Collections.Generic.Dictionary<DateTime, uint> GetSamplesForMethod(
         string methodNameFragment, out string matchedMethodName)
      {
         PriroraAssert.Assert(methodNameFragment != null);
         // Takes the first name, in the set's enumeration order, that contains the fragment as a
         // case-sensitive substring; when several names match, the winner is not fixed.
         string matched = MethodCallHandles.FirstOrDefault(handle => handle.Contains(methodNameFragment));

         if(matched == null)
         {
            // No match gives an empty dictionary and an empty name rather than null.
            matchedMethodName = String.Empty;
            return new System.Collections.Generic.Dictionary<DateTime, uint>();
         }

         matchedMethodName = matched;
         // For example, samples at times t1 and t2 holding 4 and 0 calls map to 4 and 0; calls in
         // the current, unfinished interval are not included.
         lock(m_samplesLock)
         {
            // Samples that share the same DateTime.Now value are merged by adding their counts,
            // since each timestamp can appear only once as a key.
            return m_samples.GroupBy(sample => sample.Timestamp).ToDictionary(group => group.Key,
               group => group.Aggregate(0u, (total, sample) => total + sample.MethodCalls.GetCallCount(matched)));
         }
      }

      private void TakeSample()
      {
         lock(m_samplesLock)
         {
            // The filled instance moves into the sample and a fresh pooled one takes its place
            // inside the same lock, so a call counts in exactly one interval.
            var nFilledChunks = m_currentMethodCalls;
            m_currentMethodCalls = MethodCallCounts.Allocate();
            var nCurrentTimestamp = DateTime.Now;
            var sample = new Sample(nCurrentTimestamp, nFilledChunks);
            m_samples.Add(sample);
         }
      }

      private static readonly PRIRORA.Severity.SeverityTraceSource s_traceSource = 
         new PRIRORA.Severity.SeverityTraceSource("MethodCallFrequencyProfiler");

      private void SamplingTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
      {
         try
         {
            PRIRORA.UtilsLib.ThreadManager.AddAndSetDebugName("MethodCallFreq.SamplingTimerElapsed");
            // Exceptions from a tick are traced and not rethrown.
            TakeSample();
         }
         catch(Exception ex)
         {
            ((System.Diagnostics.TraceSource)s_traceSource).TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SamplingTimer_Elapsed: Got exception {0}", ex);
         }
         finally
         {
            PRIRORA.UtilsLib.ThreadManager.ClearDebugName();
         }
      }
   }
}
