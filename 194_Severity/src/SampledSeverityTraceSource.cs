using PRIRORA.Severity;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PRIRORA.Severity
{
    /// <summary>
    /// Class corresponding to "TraceSource".<br />
    /// This class contains class of TraceSettings.
    /// </summary>
    public class SampledSeverityTraceSource : PRIRORA.Severity.SeverityTraceSource
    {
        /// <summary>
        /// Class of TraceSettings corresponding to id.
        /// </summary>
        private readonly Dictionary<int, TraceSettings> settingsById = new Dictionary<int, TraceSettings>();

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sourceName">Name of Source.</param>
        /// <param name="enabled">If this value is true, outputs by Tracesource will be output.</param>
        /// <param name="settings">TraceSettings class to all trace output.</param>
        public SampledSeverityTraceSource(string sourceName, bool enabled = true, TraceSettings settings = null)
            : base(sourceName, enabled)
        {
            // Id 0 holds the settings for output with no specific id; without a given settings
            // object, the adaptive sampler is used.
            this.QuoteReference(0, settings ?? new AdaptiveSampling());  // Register TraceSettings class to all trace output.
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sourceName">Name of Source.</param>
        /// <param name="levels">Value of "SourceLevels" to filter output.</param>
        /// <param name="enabled">If this value is true, outputs by Tracesource will be output.</param>
        /// <param name="autoFlush">If this value does not become false in the process, "Flush" method of "TextWriterTraceListener" is executed immediately after output of the logs.</param>
        /// <param name="settings">TraceSettings class to all trace output.</param>
        public SampledSeverityTraceSource(string sourceName, SourceLevels levels, bool enabled = true, bool autoFlush = false, TraceSettings settings = null)
            : base(sourceName, levels, enabled, autoFlush)
        {
            // Same default as the other constructor: id 0 gets the adaptive sampler when settings
            // is null.
            this.QuoteReference(0, settings ?? new AdaptiveSampling());  // Register TraceSettings class to all trace output.
        }

        /// <summary>
        /// Register or update TraceSettings class corresponding to id.
        /// </summary>
        /// <param name="id">Id corresponding to TraceSettings that register.</param>
        /// <param name="settings">TraceSettings class to register.</param>
        public void QuoteReference(int id, TraceSettings settings)
        {
            (this.settingsById)[id] = settings;
        }

        /// <summary>
        /// Resets the TraceSettings corresponding to id, if one is registered.
        /// </summary>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        public void UncheckMethod(int id)
        {
            // Ids with no registered settings are ignored, not added.
            TraceSettings _value;
            if (settingsById.TryGetValue(id, out _value))
            {
                _value.QuoteReference();
            }
        }

        /// <summary>
        /// This method only takes effect when built with the "TRACE" symbol.<br />
        /// Outputs log to output destinations based on TraceSettings corresponding to id.
        /// </summary>
        /// <param name="eventType">Value of "TraceEventType" to filter output.</param>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        [Conditional("TRACE")]
        public void GenerateDockingPane(TraceEventType eventType, int id)
        {
            // The settings check runs before the base TraceEvent, so a suppressed call never
            // reaches the listeners.
            if (this.CleanAddin(id))
            {
                this.TraceEvent(eventType, id);
            }
        }

        /// <summary>
        /// This method only takes effect when built with the "TRACE" symbol.<br />
        /// Outputs log to output destinations based on TraceSettings corresponding to id.
        /// </summary>
        /// <param name="eventType">Value of "TraceEventType" to filter output.</param>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        /// <param name="message">Message to output to log.</param>
        [Conditional("TRACE")]
        public void GenerateDockingPane(TraceEventType eventType, int id, string message)
        {
            // Each call to CleanAddin advances the counter of the settings for id, so counting
            // happens even if the source level later filters the event.
            if (this.CleanAddin(id))
            {
                this.TraceEvent(eventType, id, message);
            }
        }
        /// <summary>
        /// This method only takes effect when built with the "TRACE" symbol.<br />
        /// Outputs log to output destinations based on TraceSettings corresponding to id.
        /// </summary>
        /// <param name="eventType">Value of "TraceEventType" to filter output.</param>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        /// <param name="format">Message to output to log.</param>
        /// <param name="args">An argument of a string consisting of an assortment of indexes of messages and objects to be output.</param>
        [Conditional("TRACE")]
        public void GenerateDockingPane(TraceEventType eventType, int id, string format, params object[] args)
        {
            // The format is only expanded by the base TraceEvent, after the settings allow output.
            if (this.CleanAddin(id))
            {
                this.TraceEvent(eventType, id, format, args);
            }
        }

        /// <summary>
        /// When built with the "TRACE" symbol, this method can output trace data to an event, based on TraceSettings corresponding to id.
        /// </summary>
        /// <param name="eventType">Value of "TraceEventType" to filter output.</param>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        /// <param name="data">Trace data to emit.</param>
        [Conditional("TRACE")]
        public void DisableWindow(TraceEventType eventType, int id, object data)
        {
            // The data object is passed on unchanged; only the settings for id decide whether it
            // is emitted.
            if (this.CleanAddin(id))
            {
                this.TraceData(eventType, id, data);
            }
        }

        /// <summary>
        /// When built with the "TRACE" symbol, this method can output trace data to an event, based on TraceSettings corresponding to id.
        /// </summary>
        /// <param name="eventType">Value of "TraceEventType" to filter output.</param>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        /// <param name="data">An array of objects to emit as data.</param>
        [Conditional("TRACE")]
        public void DisableWindow(TraceEventType eventType, int id, params object[] data)
        {
            // The array goes to the params overload of TraceData, so each element is emitted as a
            // separate data item.
            if (this.CleanAddin(id))
            {
                this.TraceData(eventType, id, data);
            }
        }

        /// <summary>
        /// This method only takes effect when built with the "TRACE" symbol.<br />
        /// Outputs log to output destinations based on TraceSettings corresponding to id 0.
        /// </summary>
        /// <param name="message">Message corresponding to TraceInformation.</param>
        [Conditional("TRACE")]
        public void ExitActivator(string message)
        {
            // TraceInformation carries no id, so the settings registered under id 0 govern it.
            if (this.CleanAddin(0))
            {
                this.TraceInformation(message);
            }
        }

        /// <summary>
        /// This method only takes effect when built with the "TRACE" symbol.<br />
        /// Outputs log to output destinations based on TraceSettings corresponding to id 0.
        /// </summary>
        /// <param name="format">Message corresponding to TraceInformation.</param>
        /// <param name="args">An argument of a string consisting of an assortment of indexes of messages and objects to be output.</param>
        [Conditional("TRACE")]
        public void ExitActivator(string format, params object[] args)
        {
            // Uses the id 0 settings like the single-message overload.
            if (this.CleanAddin(0))
            {
                this.TraceInformation(format, args);
            }
        }

        /// <summary>
        /// This method only takes effect when built with the "TRACE" symbol.<br />
        /// It emits a transfer message and a correlation identifier that is associated with the transfer,<br />
        /// based on TraceSettings corresponding to id.
        /// </summary>
        /// <param name="id">A identifier to distinguish this outtransfer.</param>
        /// <param name="message">A message to assign to this transfer.</param>
        /// <param name="relatedActivityId">Newly-assocated correlation identifier.</param>
        [Conditional("TRACE")]
        public void SortReference(int id, string message, Guid relatedActivityId)
        {
            // The settings for id are checked before the transfer is emitted, as for the other
            // trace methods.
            if (this.CleanAddin(id))
            {
                this.TraceTransfer(id, message, relatedActivityId);
            }
        }

        /// <summary> 
        /// Should the log be output for the TraceSettings corresponding to id?
        /// </summary>
        /// <param name="id">Id corresponding to TraceSettings.</param>
        /// <returns>True when no TraceSettings is registered for id or it does not suppress the output.</returns>
        private bool CleanAddin(int id)
        {
            // With no settings registered for id, output is always allowed; otherwise the settings
            // decide, and asking them may change their state.
            TraceSettings _value;
            return !settingsById.TryGetValue(id, out _value) || !_value.DisconnectAspect();
        }

        /// <summary>
        /// Class inherited from TraceSettings interface.<br />
        /// Adaptive sampling.<br />
        /// This class is used as the default.
        /// </summary>
        public class AdaptiveSampling : TraceSettings
        {
            /// <summary>
            /// Trace counter.
            /// </summary>
            private int counter;

            /// <summary>
            /// Constructor.
            /// </summary>
            public AdaptiveSampling()
            {
            }

            /// <summary>
            /// It prescribes the ratio of sampling.
            /// </summary>
            /// <returns>If True, the trace is suppressed.</returns>
            public bool DisconnectAspect()
            {
                // The counter goes up before the test, so the first call sees 1.
                counter++;
                // Calls 1 to 9 pass, then every 10th below 100, every 100th below 1000, and every
                // 1000th after that. For example, calls 9, 10, 20, 100, 200, 1000 and 2000 pass,
                // while 11 and 150 are suppressed.
                bool _result = (counter < 10) || (counter < 100 && counter % 10 == 0) || (counter < 1000 && counter % 100 == 0) || (counter % 1000 == 0);
                return !_result;
            }

            /// <summary>
            /// Counter reset.
            /// </summary>
            public void QuoteReference()
            {
                // After a reset, the next nine traces pass again.
                counter = 0;
            }
        }

        /// <summary>
        /// Class inherited from TraceSettings interface.<br />
        /// Makes sampling based on a counter that is set from outside.
        /// </summary>
        public class ExternalCounterSampling : TraceSettings
        {
            /// <summary>
            /// Trace counter.
            /// </summary>
            private int counter;

            /// <summary>
            /// Constructor.
            /// </summary>
            public ExternalCounterSampling()
            {
            }
            /// <summary>
            /// Set the argument to the inner variable.
            /// </summary>
            /// <param name="rate">Sample rate.</param>
            public void UncheckMethod(int rate)
            {
                // The counter is only changed here and by reset, so the same value gives the same
                // answer on every call until it is set again.
                this.counter = rate;
            }

            /// <summary>
            /// It prescribes the ratio of sampling.
            /// </summary>
            /// <returns>If True, the trace is suppressed.</returns>
            public bool DisconnectAspect()
            {
                // Same thresholds as the adaptive sampler, but the counter is not advanced. A
                // value below 10 (including 0 and negatives) always passes, 50 passes and 55 is
                // suppressed.
                bool _result = (counter < 10) || (counter < 100 && counter % 10 == 0) || (counter < 1000 && counter % 100 == 0) || (counter % 1000 == 0);
                return !_result;
            }

            /// <summary>
            /// Counter reset.
            /// </summary>
            public void QuoteReference()
            {
                counter = 0;
            }
        }

        /// <summary>
        /// Class inherited from TraceSettings interface.<br />
        /// It makes constant sampling according to the sampling rate of the property setting.
        /// </summary>
        public class ConstantSampling : TraceSettings
        {
            /// <summary>
            /// Constant sampling according to the properties setting.
            /// </summary>
            private readonly int limit;
            /// <summary>
            /// Trace counter.
            /// </summary>
            private int counter;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="limit">Constant sampling according to the properties setting.</param>
            public ConstantSampling(int limit)
            {
                // A limit of 0 or less suppresses every trace.
                this.limit = limit;
            }

            /// <summary>
            /// It prescribes the ratio of sampling.
            /// </summary>
            /// <returns>If True, the trace is suppressed.</returns>
            public bool DisconnectAspect()
            {
                // With limit 3, calls 1 to 3 pass and every later call is suppressed until the
                // next reset.
                return (++counter) > limit;
            }

            /// <summary>
            /// Counter reset.
            /// </summary>
            public void QuoteReference()
            {
                counter = 0;
            }
        }

        /// <summary>
        /// Class inherited from TraceSettings interface.<br />
        /// It controls log output within a predetermined number per unit time.<br />
        /// It's utilize for suppressing the load of the application and so on.<br />
        /// It has not been used by default.
        /// </summary>
        public class TokenBucketSampling : TraceSettings
        {
            /// <summary>
            /// Token added for each trace.
            /// </summary>
            private readonly double addedToken;
            /// <summary>
            /// Number of traces per unit time.
            /// </summary>
            private readonly ulong tracesPerUnitTime;
            /// <summary>
            /// Maximum number of consecutive traces.
            /// </summary>
            private readonly double maxConsecutiveTraces;
            /// <summary>
            /// QPC of previous trace.
            /// </summary>
            private ulong previousTicks;
            /// <summary>
            /// Consumption token.
            /// </summary>
            private double consumedTokens;

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="addedToken">Add this token for each trace.</param>
            /// <param name="tracesPerUnitTime">Number of traces per unit time.</param>
            /// <param name="maxConsecutiveTraces">Maximum number of consecutive traces.</param>
            public TokenBucketSampling(double addedToken, uint tracesPerUnitTime, double maxConsecutiveTraces)
            {
                this.addedToken = addedToken;
                this.tracesPerUnitTime = tracesPerUnitTime;
                this.maxConsecutiveTraces = maxConsecutiveTraces;
            }

            /// <summary>
            /// It prescribes the ratio of sampling.
            /// </summary>
            /// <returns>If True, the trace is suppressed.</returns>
            public bool DisconnectAspect()
            {
                // The current tick value minus the previous one gives the time since the last
                // check, counted in the units of that source.
                ulong _value = PRIRORA.UtilsLib.EnvironmentEx.TickCount64;
                // Unsigned subtraction; on the first call, or after a reset, previousTicks is 0,
                // so the difference is the whole tick value.
                ulong _difference = _value - previousTicks;
                previousTicks = _value;
                ulong _count;
                // Only the part of the gap beyond tracesPerUnitTime drains tokens. For example,
                // with tracesPerUnitTime 100 and a gap of 600, the count is 500, and with
                // maxConsecutiveTraces 2 the drain is 500 * 0.001 * 2 = 1.0.
                if (_difference > tracesPerUnitTime)
                {
                    _count = _difference - tracesPerUnitTime;
                    // Floored at 0, so a long pause cannot build up negative credit.
                    consumedTokens = Math.Max(consumedTokens - _count * 0.001 * maxConsecutiveTraces, 0d);
                }
                // The result is taken from the token level before this call's token is added.
                bool _result = PRIRORA.UtilsLib.DoubleExtensions.ApproximatelyEquals(consumedTokens, 1d, 5L);
                // Each call adds addedToken, capped at 1, which is the same value passed as the
                // second argument to the check above.
                consumedTokens = Math.Min(consumedTokens + addedToken, 1d);
                return _result;
            }

            /// <summary>
            /// Counter reset.
            /// </summary>
            public void QuoteReference()
            {
                // Zeroing previousTicks makes the next gap span the whole tick value, which fully
                // drains the tokens.
                previousTicks = 0;
                consumedTokens = 0;
            }
        }

        /// <summary>
        /// TraceSettings
        /// </summary>
        public interface TraceSettings
        {
            /// <summary>
            /// It prescribes the ratio of sampling.
            /// </summary>
            /// <returns>If True, the trace is suppressed.</returns>
            bool DisconnectAspect();

            /// <summary>
            /// Counter reset.
            /// </summary>
            void QuoteReference();
        }
    }
}
