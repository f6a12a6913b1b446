/*
 * Acts as a read-only string assigner function that starts with an empty value and shows value
 * text passed in through IDisplaysLegendOrValue. When a displayable value arrives, it sends the
 * generator's full display string. If a timeout was given, it also arms a one-shot timer whose
 * callback sends an empty string to clear the text. Each new value re-arms the timer, so the text
 * clears only after the timeout passes with no further value. Disposing releases the timer.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DeviceManagement
{
    public class ValueDisplayTextFunction : ReadonlyStringAssignerFunction, IDisplaysLegendOrValue, IDisposable
    {
        #region static data members...

        private static readonly string[] Legends = { "VDF", "Value Display Func" };
        private static readonly SeverityTraceSource
            Log = new SeverityTraceSource("ValueDisplayTextFunction", SourceLevels.Warning);

        #endregion

        #region instance data members...

        private readonly int? blinkMs;
        private System.Threading.Timer timer;

        #endregion

        #region constructors...

        public ValueDisplayTextFunction(string name, AssignerRegularity regularity, int regular,
            int index, int? msValueDisplayTimeout)
            : base(name, regularity, regular, index, "", Legends)
        {
            // With a null timeout the timer is never armed, so shown text stays until another
            // value replaces it.
            this.blinkMs = msValueDisplayTimeout;
            // Don't start it, first start should be on value changed event
            timer = new System.Threading.Timer(RevertTextCallback);
        }

        #endregion

        #region private methods...

        /// <summary>
        /// Runs on a thread-pool thread when the timer fires; exceptions are logged and rethrown
        /// only when the process is set to terminate on unhandled exceptions.
        /// </summary>
        private void RevertTextCallback(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"RevertTextCallback");
                SendValue(string.Empty);
            }
            catch (Exception e)
            {
                Log.TraceEvent(TraceEventType.Error, 0, "RevertTextCallback failed with {0}", e);
                // re-raise the exception if we're in debug mode, otherwise swallow it
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        #endregion

        #region public methods...

        /// <summary>
        /// Does nothing; the shown text comes only from DisplayValue.
        /// </summary>
        void IDisplaysLegendOrValue.DisplayPrepareData(PrepareEventArgs args)
        {
        }

        void IDisplaysLegendOrValue.DisplayValue(ValueDisplayStringGenerator propertyGenerator, ValueEventArgs e,
            PrepareEventArgs preparedArgs, bool displayable)
        {
            // Values that are not displayable are ignored and leave the current text and any
            // pending clear untouched.
            if (displayable)
            {
                // The -1 period makes the timer fire once, and Change resets the due time; with a
                // 2000 ms timeout, values at 0 ms and 1500 ms clear the text at 3500 ms.
                SendValue(propertyGenerator.FullDisplayString(e, preparedArgs));
                // Schedule timer to clear value when done
                if (blinkMs != null)
                    timer.Change(blinkMs.Value, -1);
            }
        }

        #region implementation of IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool canDisposeManagedResources)
        {
            if (canDisposeManagedResources)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        #endregion

        #endregion
    }
}
