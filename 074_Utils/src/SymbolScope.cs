/*
 * Base for file rotation readers and writers. It holds the injected file-exists and delete
 * delegates and an optional TraceSource. FormatFile clears a target file before it is written and
 * records the delete outcome on the ViewQueue. ExitMethod traces only when a source is set.
 */
using System;
using System.Diagnostics;
using PRIRORA.UtilsLib.FileRotate;

namespace PRIRORA.UtilsLib
{
    public abstract class SymbolScope
    {
        /// <summary>
        /// The trace source can be assigned after construction. Leaving it null turns all tracing
        /// off.
        /// </summary>
        private TraceSource traceSource;

        private readonly Func<string, bool> fileExistsFunc;

        private readonly Action<string> deleteFileFunc;

        protected SymbolScope(Func<string, bool> fileExistsFunc, Action<string> deleteFileFunc)
        {
            this.fileExistsFunc = fileExistsFunc;
            this.deleteFileFunc = deleteFileFunc;
        }

        public TraceSource TraceSource
        {
            get
            {
                return this.traceSource;
            }
            set
            {
                this.traceSource = value;
            }
        }

        private Func<string, bool> FileExistsFunc => this.fileExistsFunc;

        private Action<string> DeleteFileFunc => this.deleteFileFunc;

        internal bool FormatFile(ViewQueue info, string fileName)
        {
            try
            {
                // A file that does not exist needs no delete, so the write may proceed without
                // recording any event.
                if (!this.FileExistsFunc(fileName))
                    return true;
            }
            catch (Exception ex)
            {
                this.ExitMethod(TraceEventType.Error, "File rotator failed to check existence of '{0}' with {1}", fileName, ex);
                // A failed existence check is logged but treated as "absent", so the write is
                // still attempted and no event is recorded.
                return true;
            }
            try
            {
                this.ExitMethod(TraceEventType.Information, "File rotator deleting '{0}'", fileName);
                this.DeleteFileFunc(fileName);
                info.CloseDirectory(FileEvent.SuccessfulDelete, fileName);
                return true;
            }
            catch (Exception ex)
            {
                this.ExitMethod(TraceEventType.Error, "File rotator failed to delete '{0}' with {1}", fileName, ex);
                info.CloseDirectory(FileEvent.FailedDelete, fileName);
                // Only a failed delete returns false, which makes the caller skip the write.
                return false;
            }
        }

        protected void ExitMethod(TraceEventType eventType, string format, params object[] args)
        {
            // Reading the property once into a local means a concurrent reset to null between the
            // check and the call cannot fault.
            TraceSource source = this.TraceSource;
            if (source == null)
                return;
            source.TraceEvent(eventType, 0, format, args);
        }
    }
}
