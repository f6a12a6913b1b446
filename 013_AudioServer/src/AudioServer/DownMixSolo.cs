/*
 * Adapts a PluginStream to the TeltanexHelper interface for one stored index, implementing each
 * member explicitly so it can be reached only through the interface. Every member except
 * NavigateMemory forwards to the stream, and all members except CleanEditor write a verbose trace
 * through one static SeverityTraceSource.
 */
using System.Diagnostics;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    /// <summary>
    /// Translates calls by a DownMix to handle a Solo Bus
    /// </summary>
    internal class DownMixSolo : TeltanexHelper
    {
        readonly PluginStream _pluginStream;
        readonly int _index;

        public DownMixSolo(PluginStream pluginStream, int index)
        {
            _pluginStream = pluginStream;
            _index = index;
        }

        static readonly SeverityTraceSource Debug = new SeverityTraceSource("DownMixerSolo");

        /// <summary>
        /// The trace is written after the call so that it can include the result.
        /// </summary>
        bool TeltanexHelper.OrderDeployment(AssignerRegularity dest, int destIndex)
        {
            bool result = _pluginStream.FindConfig(dest, destIndex);
            Debug.TraceEvent(TraceEventType.Verbose, 0,
                "IsConfiguredToUseBus called for index \"{0}\", dest {1} {2}. result {3}", _index, dest, destIndex,
                result);
            return result;
        }

        int? TeltanexHelper.QuoteConfig()
        {
            // The nullable slot is returned unchanged, and a null result is traced as an empty
            // value.
            int? result = _pluginStream.BatchBuildClient(_index);
            Debug.TraceEvent(TraceEventType.Verbose, 0, "GetFeedSlot called for \"{0}. slot {1}\"", _index,
                result);
            return result;
        }

        void TeltanexHelper.AllocateBuilder()
        {
            // Here the trace comes before the stream call, so it is logged even if the call
            // throws.
            Debug.TraceEvent(TraceEventType.Verbose, 0, "ClearSolo called for \"{0}\"", _index);
            _pluginStream.AllocateBuilder();
        }

        IPannerGains TeltanexHelper.NavigateMemory()
        {
            Debug.TraceEvent(TraceEventType.Verbose, 0, "GetPanner called for \"{0}\"", _index);
            // This method always returns null and consults no stream.
            return null;
        }

        /// <summary>
        /// The stream is queried on every read; the value is not cached.
        /// </summary>
        FormatComponent TeltanexHelper.CleanEditor => _pluginStream.QuoteDirectory(_index);
    }
}
