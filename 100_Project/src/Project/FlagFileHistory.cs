/*
 * Creates and removes marker files on disk. SetFlagfile opens the file, or creates it, with
 * exclusive access and flushes it to disk without writing any content. DeleteFlagfile opens an
 * existing file exclusively with DeleteOnClose, so the file goes away when the empty using block
 * closes the stream. Both calls are serialized per instance, and any I/O error is traced instead
 * of being thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

using PRIRORA.Severity;

namespace Project
{
    //---------------------------------------------------------------------------------------

    class FlagFileHistory
    {
        /// <summary>
        /// 4096 bytes, the buffer size for both file streams.
        /// </summary>
        private const int m_BufferSize = 0x1000;

        //------------------------------------------------------------------------------

        private readonly object m_ThisLock = new object();

        private static readonly SeverityTraceSource m_FlagFileTraceSource = new SeverityTraceSource( "FlagFile", SourceLevels.Warning );

        //-------------------------------------------------------------------------

        public void SetFlagfile( string filePath )
        {
            try
            {
                lock (this.m_ThisLock)
                {
                    // OpenOrCreate leaves an existing file's content and length as they are.
                    // FileShare.None makes the open fail, and the failure get traced, if another
                    // handle has the file open.
                    using (var file = new FileStream(filePath,
                                                    FileMode.OpenOrCreate,
                                                    FileAccess.ReadWrite,
                                                    FileShare.None,
                                                    m_BufferSize,
                                                    FileOptions.None))
                    {
                        // Flush(true) also asks the operating system to write its buffers to disk,
                        // so the new file is there before the call returns.
                        file.Flush( true );
                    }
                }
            }
            catch ( Exception ex )
            {
                m_FlagFileTraceSource.TraceEvent( TraceEventType.Error, 0, "SetFlagfile {0} exception {1}", filePath, ex );
            }
        }


        public void DeleteFlagfile( string filePath )
        {
            try
            {
                lock (this.m_ThisLock)
                {
                    // If the file disappears between this check and the open, the open throws and
                    // the catch below traces it.
                    if (File.Exists(filePath))
                    {
                        using( new FileStream(filePath,
                                            FileMode.Open,
                                            FileAccess.Read,
                                            FileShare.None,
                                            m_BufferSize,
                                            FileOptions.DeleteOnClose) )
                            {}
                    }
                }
            }
            catch ( Exception ex )
            {
                m_FlagFileTraceSource.TraceEvent( TraceEventType.Error, 0, "DeleteFlagfile exception {0}", ex );
            }
        }
    }
}
