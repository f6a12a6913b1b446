using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.GenericFunctionLib
{
    /// <summary>
    ///     Abstract class that provides a mechanism to force a bool state for a OverridableBoolGenericFunction
    /// </summary>
    public abstract class FunctionOverrider
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="diagLabel">
        ///     A diagnostic label.
        /// </param>
        protected FunctionOverrider(string diagLabel)
        {
            this.diagLabel = diagLabel;
        }

        /// <summary>
        ///     Activates the restriction specified by ApplyRestriction().
        /// </summary>
        protected abstract void ActivateRestriction();

        /// <summary>
        ///     Deactivates the restriction specified by ApplyRestriction().
        /// </summary>
        protected abstract void DeactivateRestriction();

        /// <summary>
        ///     Applies the restriction.
        ///     For each source, a shutdown may be applied (sources cannot shutdown themselves more than once)
        /// </summary>
        /// <param name="source">
        ///     The source of the restriction application.
        /// </param>
        public void ApplyRestriction(object source)
        {
            bool firstRestriction = false;

            lock (syncObject)
            {
                // A source is counted only once. Applying it again is only logged and does not
                // change the count.
                if (restrictingSources.Add(source))
                {
                    if (1 == restrictingSources.Count)
                    {
                        firstRestriction = true;
                    }
                }
                else
                {
                    FunctionOverriderTraceSource.TraceEvent(TraceEventType.Verbose, "ApplyRestriction: {0} already restricted by {1}", diagLabel, source);
                }
            }

            FunctionOverriderTraceSource.TraceEvent(TraceEventType.Verbose, "ApplyRestriction of {0} by {1}, activating: {2}", diagLabel,
                                                    source, firstRestriction);

            // The activation runs outside the lock. Because of this, a concurrent remove can run
            // between the count change and the activation.
            if (firstRestriction)
            {
                ActivateRestriction();
            }
        }

        /// <summary>
        ///     Removes a previously applied restriction from the specified source.  The restriction is no
        ///     longer applied once all sources that have applied it have been removed.
        /// </summary>
        /// <param name="source">
        ///     The source of the restriction removal.
        /// </param>
        public void RemoveRestriction(object source)
        {
            bool lastResriction = false;

            lock (syncObject)
            {
                // Removing a source that never applied the restriction is only logged and does not
                // change the count.
                if (restrictingSources.Remove(source))
                {
                    if (0 == restrictingSources.Count)
                    {
                        lastResriction = true;
                    }
                }
                else
                {
                    FunctionOverriderTraceSource.TraceEvent(TraceEventType.Verbose, "RemoveRestriction: {0} wasn't previously restricted by {1}",
                                                            diagLabel, source);
                }
            }

            FunctionOverriderTraceSource.TraceEvent(TraceEventType.Verbose, "RemoveRestriction of {0} by {1}, deactivating: {2}", diagLabel,
                                                    source, lastResriction);

            // The deactivation runs outside the lock, just as the activation does.
            if (lastResriction)
            {
                DeactivateRestriction();
            }
        }

        #region Fields

        /// <summary>
        ///     Sources currently applying the restriction.
        /// </summary>
        private readonly HashSet<object> restrictingSources = new HashSet<object>();

        private readonly string diagLabel;
        private readonly object syncObject = new object();
        private static readonly SeverityTraceSource FunctionOverriderTraceSource = new SeverityTraceSource("FunctionOverrider", SourceLevels.Information);
        #endregion
    }
}
