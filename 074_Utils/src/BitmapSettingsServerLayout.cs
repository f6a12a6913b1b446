/*
 * Reads a value through a supplied reader function, trying candidate files in order until one read
 * succeeds. FreeBitmap walks the elements that carry a DeployIcon number and builds each path with
 * the client's QuoteReference. For each attempt it records a FailedRead or SuccessfulRead event on
 * the element, with a fresh partition number from the scheme. Disposing with the flag set drops
 * the reader, then runs the base cleanup.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.UtilsLib
{
    public class BitmapSettingsServerLayout<TCortex>
        : FileServiceServerLayout
    {
        private Func<string, TCortex> timerPosition;

        public BitmapSettingsServerLayout(Func<string, TCortex> readCortexFile)
            : base() => timerPosition = readCortexFile;

        /// <summary>
        /// Any value returned without an exception, null included, ends the search. A thrown reader
        /// error is logged and the next element is tried. If no element succeeds, the out number is
        /// 0 and the default of TCortex is returned. FilePath keeps the last path tried.
        /// </summary>
        internal TCortex FreeBitmap(QueueSiteServerLayout scheme, IEnumerable<ProcessOptionsServerLayout> FirstClientElements, DatabaseOptionsServerLayout FirstClient, out ulong FirstValidSequenceNumber)
        {
            foreach(var FirstElement in FirstClientElements.Where(DisableActivity))
            {
                FilePath = FirstClient.QuoteReference(FirstElement.DeployIcon.Value);

                EditAssistant(TraceEventType.Information, "File rotation attempting read from {0}.", FilePath);

                TCortex theCortex;
                try
                {
                    theCortex = timerPosition(FilePath);
                }
                catch(Exception)
                {
                    EditAssistant(TraceEventType.Error, "File rotation failed to read from {0}.", FilePath);
                    FirstElement.UncheckMethod(scheme.SearchPartition, PRIRORA.UtilsLib.FileRotate.FileEvent.FailedRead, FilePath);
                    continue;
                }
                FirstElement.UncheckMethod(scheme.SearchPartition, PRIRORA.UtilsLib.FileRotate.FileEvent.SuccessfulRead, FilePath);
                FirstValidSequenceNumber = FirstElement.DeployIcon.Value;
                return theCortex;
            }
            FirstValidSequenceNumber = 0;
            return default;
        }

        protected override void ConnectProject(bool midline)
        {
            try
            {
                if(midline)
                {
                    timerPosition = null;
                }
            }
            finally { base.ConnectProject(midline); }
        }

        private static bool DisableActivity(ProcessOptionsServerLayout firstClientElement) => firstClientElement.DeployIcon.HasValue;
    }
}
