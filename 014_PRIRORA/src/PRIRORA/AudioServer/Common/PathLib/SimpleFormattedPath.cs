/*
 * A path that holds one Format under a lock and announces changes through FormatChangedEvent. The
 * constructor points each processing block's FormatInfo at this path, so blocks read the path's
 * format; SetFormat swaps the format and then raises the event.
 */
using System;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.AudioServer.Common.PathLib
{
    public class SimpleFormattedPath : Path, IFormatAware, IHasFormatAware
    {
        private readonly object m_mutex = new object();
        
        private Format m_format;
    
        // For IHasFormatAware
        IFormatAware IHasFormatAware.FormatAware { get { return this; } }

        // Constructor
        public SimpleFormattedPath(AssignerRegularity regularity, int regular, Format initialFormat = null)
            : base(regularity, regular)
        {
            m_format = initialFormat;
            // AllProcessingBlocks comes from the base Path, whose constructor has already run at
            // this point.
            foreach (ProcessingBlock processingBlock in AllProcessingBlocks)
            {
                processingBlock.FormatInfo = this;
            }
        }

        // For IFormatAware
        public event Action<FormatChangeType> FormatChangedEvent;

        private void RaiseFormatChanged(FormatChangeType formatChangeType)
        {
            FormatChangedEvent?.Invoke(formatChangeType);
        }

        public Format GetFormat()
        {
            lock (m_mutex)
            {
                return m_format;
            }
        }

        public int NumLegs
        {
            get
            {
                lock (m_mutex)
                {
                    // Zero legs when no format is set.
                    return m_format?.NumComponents ?? 0;
                }
            }
        }

        public void SetFormat(Format format, FormatChangeType formatChangeType)
        {
            lock (m_mutex)
            {
                m_format = format;
            }
            // Raised after the lock is released, so handlers run without holding the mutex; a
            // handler may see a newer format if another SetFormat ran in between.
            RaiseFormatChanged(formatChangeType);
        }
    }
}
