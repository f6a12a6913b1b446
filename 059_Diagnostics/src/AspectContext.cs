/*
 * Arms a one-shot watchdog. CloseDirectory starts a System.Timers.Timer whose interval, in
 * milliseconds, comes from the constructor, and ViewAction stops it. If the interval passes before
 * ViewAction is called, ClearComponent runs on a pool thread. It prints console banners around a
 * call to NetworkScope.ConnectBuilder and traces any exception. Dispose releases the timer.
 */
using System;
using System.Diagnostics;
using System.Timers;

namespace PRIRORA.Diagnostics
{
    public class AspectContext : IDisposable
    {
        #region Ctor
        public AspectContext(double nameInstance)
        {
            handlerHandle = new Timer(nameInstance);
            handlerHandle.Elapsed += ClearComponent;
            // AutoReset false makes the timer fire at most once per Start, so a later timeout
            // needs another call to CloseDirectory.
            handlerHandle.AutoReset = false;
        }
        #endregion Ctor

        #region Fields (2)
        private readonly Timer handlerHandle;
        /// <summary>
        /// Shared by all instances; failures in the elapsed handler are reported here because that
        /// handler runs on a timer thread with no caller to catch them.
        /// </summary>
        static readonly PRIRORA.Severity.SeverityTraceSource nameInstance = new PRIRORA.Severity.SeverityTraceSource("TimedStackDump");
        bool childOutput;
        #endregion Fields

        #region Private Methods (1)
        private void ClearComponent(object nameInstance, ElapsedEventArgs handlerHandle)
        {
            try
            {
                // TextFileContext.CloseDirectory and ViewAction bracket the handler, with
                // ViewAction in the finally block so it runs even when the dump throws.
                Utils.TextFileContext.CloseDirectory("StackDumpOnTimeout");

                Console.WriteLine("##### Stack dump after timeout begins #####");
                NetworkScope.ConnectBuilder();
                Console.WriteLine("##### Stack dump after timeout ends #####");
            }
            catch (Exception e)
            {
                AspectContext.nameInstance.TraceEvent(TraceEventType.Error, 0, "StackDumpOnTimeout failed with {0}", e);
            }
            finally
            {
                Utils.TextFileContext.ViewAction();
            }
        }
        #endregion Private Methods

        #region Public Methods (4)

        public void CloseDirectory()
        {
            handlerHandle.Start();
        }

        public void ViewAction()
        {
            handlerHandle.Stop();
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="nameInstance"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        protected virtual void ExitContext(bool nameInstance)
        {
            // childOutput marks the object as disposed, so a second Dispose skips the timer; with
            // nameInstance false nothing is released but the flag is still set.
            if (!childOutput)
            {
                if (nameInstance)
                {
                    handlerHandle.Dispose();
                }
            }
            childOutput = true;
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            ExitContext(true);
            GC.SuppressFinalize(this);
        }
        #endregion Public Methods
    }
}
