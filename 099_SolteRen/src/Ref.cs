using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace SolteRen
{
    /// <summary>
    /// Utility functions to ease working with the SDK
    /// </summary>
    /// <remarks>These utilities are implemented in the managed wrapper</remarks>
    public static class Utils
    {
        /// <summary>
        /// Converts dante results to trace event types
        /// </summary>
        /// <param name="result">result to convert</param>
        /// <returns>equivalent TraceEventType</returns>
        public static TraceEventType ResultToTraceEventType(uint result)
        {
            // Numeric twin of the Result overload; the same four codes map to Verbose and code 2
            // to Error.
            switch (result)
            {
                // Success, timeout and cancellation are routine outcomes, so they stay at Verbose
                // to keep traces quiet.
                case 0u:
                case 10u:
                case 55u:
                case 56u:
                    return TraceEventType.Verbose;
                case 2u:
                    return TraceEventType.Error;
                default:
                    return TraceEventType.Information;
            }
        }

        /// <summary>
        /// Converts a dante result to tracing level
        /// </summary>
        public static TraceEventType ResultToTraceEventType(Result result)
        {
            switch (result)
            {
                case Result.AUD_SUCCESS:
                case Result.AUD_ERR_TIMEDOUT:
                case Result.PRIRORA_ERR_CANCELLED:
                case Result.PRIRORA_ERR_CANCELLED_TIMEDOUT:
                    return TraceEventType.Verbose;
                case Result.AUD_ERR_SYSTEM:
                    return TraceEventType.Error;
                default:
                    return TraceEventType.Information;
            }
        }
    }

    /// <summary>
    /// Compares pointers by address, for use as a dictionary key comparer; a single shared instance
    /// is used because the constructor is private.
    /// </summary>
    public sealed class IntPtrEqualityComparer : IEqualityComparer<IntPtr>
    {
        public static IntPtrEqualityComparer Instance = new IntPtrEqualityComparer();

        private IntPtrEqualityComparer()
        {
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool Equals(IntPtr one, IntPtr two)
        {
            return one == two;
        }

        public int GetHashCode(IntPtr intPtr)
        {
            return intPtr.GetHashCode();
        }
    }

    /// <summary>
    /// Wraps the so called context which sits between the client application and Dante controller libraries
    /// </summary>
    /// <remarks>contexts are reference counted, so the client can hand ownership to any number of owners.
    /// When the context is no longer in use, the destructor will detect a zero reference count and free any resources
    /// associated with the context.  You can use exerneral reference counting of the DapiEnvironment to match the
    /// usage you need for the lifetime of a context.
    /// </remarks>
    public class DapiEnvironment : IDisposable
    {
        static TraceSource s_traceSource;

        /// <summary>
        /// Sets the tracing instance used in this module
        /// </summary>
        /// <param name="traceSource"></param>
        public static void SetTrace(TraceSource traceSource)
        {
            s_traceSource = traceSource;
        }

        IntPtr m_id;

        /// <summary>
        /// Creates the native context; the id stays zero when that fails.
        /// </summary>
        public unsafe DapiEnvironment()
        {
            dapi* api = null;
            uint result = Module1.dapi_new(&api);
            if (result != 0 && s_traceSource != null)
            {
                s_traceSource.TraceEvent(TraceEventType.Error, 0, "Failed creating the Dante API context: {0}", Module1.ResultToString((Result)result));
            }
            m_id = new IntPtr(api);
        }

        void Destroy()
        {
            ReleaseUnmanaged();
        }

        unsafe void ReleaseUnmanaged()
        {
            // Clearing m_id after dapi_delete makes a second Dispose, or the finalizer after
            // Dispose, a no-op instead of a double delete.
            if (m_id != IntPtr.Zero)
            {
                Module1.dapi_delete((dapi*)m_id.ToPointer());
                m_id = IntPtr.Zero;
            }
            GC.KeepAlive(this);
        }

        ~DapiEnvironment()
        {
            Dispose(false);
        }

        internal IntPtr Id { get { return m_id; } }
        /// <summary>
        /// Returns a null pointer once the environment has been disposed.
        /// </summary>
        internal unsafe dapi* Dapi { get { return (dapi*)m_id.ToPointer(); } }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose(bool A_0)
        {
            if (A_0)
                Destroy();
            else
                ReleaseUnmanaged();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }

    /// <summary>
    /// Throttle contract: ShouldThrottle both answers and records an occurrence, so each call
    /// counts as one event.
    /// </summary>
    internal abstract class IThrottles
    {
        [return: MarshalAs(UnmanagedType.U1)]
        public abstract bool ShouldThrottle();
        public abstract void ResetState();
    }

    /// <summary>
    /// Throttle that considers something "hot" immediately, and jraduates the temperature back to cold over time.
    /// Consider instead using the built in Exponetial Back off if Hot also means suprisingly slow!
    /// </summary>
    internal partial class HotThrottler : IThrottles
    {
        /// <summary>
        /// Temperature rises by m_heatUpAmount per call, capped at 1.0; once it reaches 1.0 further
        /// calls throttle.
        /// </summary>
        double m_heatUpAmount;
        ulong m_coolDownDelayMs;
        double m_coolDownRate;

        ulong m_prevTickCount;
        double m_temp;

        public HotThrottler(double heatUpAmount, ulong coolDownDelayMs, double coolDownRate)
        {
            m_heatUpAmount = heatUpAmount;
            m_coolDownDelayMs = coolDownDelayMs;
            m_coolDownRate = coolDownRate;
            ResetState();
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public override bool ShouldThrottle()
        {
            ulong currTickCount = Win32.GetTickCount64();
            // The first call after ResetState sees a delta equal to the full tick count, which
            // cools the temperature to zero.
            ulong delta = currTickCount - m_prevTickCount;
            m_prevTickCount = currTickCount;
            ulong coolDownDelayMs = m_coolDownDelayMs;
            // Cooling only starts after m_coolDownDelayMs of quiet; only the time beyond that
            // delay counts.
            if (delta > coolDownDelayMs)
            {
                ulong timeAboveDelayMs = delta - coolDownDelayMs;
                // Example with rate 1.0 and delay 500: a 1500 ms gap cools by 1.0 * 1.0 s, from
                // 1.0 down to 0.0.
                m_temp = Math.Max(m_temp - m_coolDownRate * (timeAboveDelayMs * 0.001), 0.0);
            }

            double temperatureAtEntry = m_temp;
            // Hotness is judged before this call's heat is added, so the call that first reaches
            // 1.0 is still reported as not hot.
            bool hot = temperatureAtEntry >= 1.0;

            m_temp = Math.Min(m_heatUpAmount + temperatureAtEntry, 1.0);
            return hot;
        }

        public override void ResetState()
        {
            m_prevTickCount = 0UL;
            m_temp = 0.0;
        }
    }
}
