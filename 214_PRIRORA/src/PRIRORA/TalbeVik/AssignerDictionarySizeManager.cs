/*
 * Records the largest assigner dictionary sizes seen in the process ini file on a timer, and reads
 * them back as starting sizes. The constructor starts a timer whose DisposeStream callback runs on
 * a thread-pool thread. Each tick asks the reporter for the current sizes and writes both when
 * either has grown past what was last written. The two static Fetch methods read the same keys and
 * fall back to 100. Dispose stops the timer.
 */
namespace PRIRORA.TalbeVik
{
    #region

    using System;
    using System.Diagnostics;
    using System.Threading;

    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    #endregion

    public class AssignerDictionarySizeManager : IDisposable
    {
        #region Fields
        private const string ControlDictionarySize = "AssignerControlDictionarySize";
        private const string FunctionDictionarySize = "AssignerFunctionDictionarySize";

        private const int DefaultDictionarySize = 100;

        private readonly IReportsAssignerDictionarySizes reporter;

        /// <summary>
        /// These hold the sizes last written to the ini file. Both start at 0, so the first tick
        /// that reports any positive size triggers a write.
        /// </summary>
        private int currentFunctionDictionarySize;
        private int currentControlDictionarySize;

        private Timer disposingTimer;
        #endregion

        #region Ctors
        public AssignerDictionarySizeManager(IReportsAssignerDictionarySizes dictionarySizeReporter)
        {
            this.reporter = dictionarySizeReporter;

            // The first tick comes after 300000 ms and then every 60000 ms, until Dispose stops
            // the timer.
            this.disposingTimer = new Timer(this.DisposeStream, null, 300000, 60000);
        }
        #endregion

        #region Static Methods

        private static readonly SeverityTraceSource ControlDictionarySizeTokens =
            new SeverityTraceSource("AssignerDictionarySizeManagement", SourceLevels.Information);

        public static int FetchControlDictionarySizeFromIniFile()
        {
            // Returned when no process ini file or stored size is available.
            int value = DefaultDictionarySize;

            IniFile iniFile = IniFileManager.GetProcessIniFile();
            if (iniFile != null)
            {
                // TryGet can overwrite value through its out parameter, so a failed lookup resets
                // it to the default.
                if (!iniFile.TryGet(ControlDictionarySize, out value))
                {
                    value = DefaultDictionarySize;
                }
            }
            else
            {
                ControlDictionarySizeTokens.TraceEvent(TraceEventType.Warning, 0, "Could not get .ini file");
            }

            return value;
        }

        public static int FetchFunctionDictionarySizeFromIniFile()
        {
            int value = DefaultDictionarySize;

            IniFile iniFile = IniFileManager.GetProcessIniFile();
            if (iniFile != null)
            {
                if (!iniFile.TryGet(FunctionDictionarySize, out value))
                {
                    value = DefaultDictionarySize;
                }
            }
            else
            {
                ControlDictionarySizeTokens.TraceEvent(TraceEventType.Warning, 0, "Could not get .ini file");
            }

            return value;
        }
        #endregion

        private void DisposeStream(object state)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("Assigner.StoreSizes");
                int currentFunctionSize = this.reporter.GetFunctionDictionarySize();
                int currentControlSize = this.reporter.GetControlDictionarySize();

                // When only one size grew, both are stored, so the other stored value can drop.
                // For example, with stored values of 100 and 90, a report of function 120 and
                // control 80 writes 120 and 80.
                if (currentFunctionSize > this.currentFunctionDictionarySize || currentControlSize > this.currentControlDictionarySize)
                {
                    this.currentFunctionDictionarySize = currentFunctionSize;
                    this.currentControlDictionarySize = currentControlSize;

                    IniFile iniFile = IniFileManager.GetProcessIniFile();
                    if (iniFile != null)
                    {
                        iniFile.Set(ControlDictionarySize, this.currentControlDictionarySize);
                        iniFile.Set(FunctionDictionarySize, this.currentFunctionDictionarySize);

                        iniFile.TrySave();
                    }
                }
            }
            catch (Exception ex)
            {
				ControlDictionarySizeTokens.TraceEvent(TraceEventType.Error, 0, "Failed to store collection sizes {0}", ex);
                // Rethrowing here raises an unhandled exception on the timer's thread-pool thread.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    throw;
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }
        

        #region Disposable

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Stopping the timer ends the periodic writes, but a callback that is already
                // running is not waited for.
                this.disposingTimer?.Dispose();
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
