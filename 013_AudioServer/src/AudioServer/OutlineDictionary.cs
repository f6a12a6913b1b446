/*
 * Acts as one down-mixer channel's solo feed through the Bookmark interface. Every member writes a
 * trace message and forwards to the owning AssistantHelper with this channel's index.
 * AssistantHelper creates one instance per channel and passes the list to its solo enable
 * function. The bus check, slot lookup, solo clearing and format come from the block, and no
 * panner is provided.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    internal class OutlineDictionary : Bookmark
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("DownMixerSolo");
        private readonly AssistantHelper m_downMixerBlock;
        /// <summary>
        /// Channel index; it selects the output slot and format component but not the bus-feed
        /// answer.
        /// </summary>
        private readonly int m_index;

        public OutlineDictionary(AssistantHelper downMixerBlock, int index)
        {
            m_downMixerBlock = downMixerBlock;
            m_index = index;
        }

        /// <summary>
        /// The answer depends only on the block's stored solo bus, so every channel of one block
        /// gives the same result.
        /// </summary>
        bool Bookmark.SortResource(AssignerRegularity id, int sessionId)
        {
            bool result = m_downMixerBlock.IsFeedingSolo(id, sessionId);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "IsConfiguredToUseBus called for index \"{0}\", dest {1} {2}. result {3}", m_index, id, sessionId, result);
            return result;
        }

        /// <summary>
        /// Null whenever the block has no DSP down-mixer attached.
        /// </summary>
        int? Bookmark.CheckComponent()
        {
            int? feedSlot = m_downMixerBlock.GetSoloOutputSlot(m_index);
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GetFeedSlot called for \"{0}. slot {1}\"", m_index, feedSlot);
            return feedSlot;
        }

        void Bookmark.EnableDeployment()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "ClearSolo called for \"{0}\"", m_index);
            // Clears solo on the whole block, not just this channel.
            m_downMixerBlock.ClearSolo();
        }

        IPannerGains Bookmark.PublishForm()
        {
            TraceSource.TraceEvent(TraceEventType.Verbose, 0, "GetPanner called for \"{0}\"", m_index);
            // No panner gains are ever supplied for a down-mixer channel.
            return null;
        }

        /// <summary>
        /// An index past the block's format component count throws from ElementAt.
        /// </summary>
        FormatComponent Bookmark.ConnectAssembly
        {
            get { return m_downMixerBlock.GetFormatComponent(m_index); }
        }
    }
}
