/*
 * Gives each recorder its own contiguous block of upstream parts, sized by the session's sample
 * rate, and keeps a reverse table of which recorder holds each part. A change of sample rate
 * recomputes the block size and reallocates every recorder. Attaching a recorder or changing its
 * number reallocates only that recorder, and detaching one releases its parts. All table updates
 * run under tableLock, and the recorder handlers and ReallocateAll trace and swallow their own
 * exceptions so that the event raiser is not disturbed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.RehearseMode;

namespace RehearseMode
{
    // ReSharper disable once InconsistentNaming
    internal sealed class ViewQueueMethodTree
    {
        /// <summary>The number of upstream parts paths per Recorder.</summary>
        private uint pathsPerRecorder;

        /// <summary>Lock for updating tables when the sample rate is changed.</summary>
        private readonly object tableLock = new object();

        /// <summary>
        /// Every upstream part starts out mapped to no recorder; the initializer reads the static
        /// upstreamParts, which is set before any instance exists.
        /// </summary>
        readonly Dictionary<GroupScopeMethodTree, Recorder> recorderByUpstreamPart
            = upstreamParts.ToDictionary(u=>u, u=>(Recorder)null);

        public ViewQueueMethodTree(Client client)
        {
            client.SampleRateChanged += OnSampleRateChanged;
            // Because the size starts at zero, a rate other than HD or DoubleHD leaves it
            // unchanged and allocates nothing; any other rate allocates every recorder already
            // attached.
            UpdatePathsPerRecorder(client);
            // Recorders attached before this allocator follow their number from here on too.
            foreach (var recorder in GroupListMethodTree.AllocateBookmark) recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            GroupListMethodTree.childWrapper += OnRecorderAttached;
            GroupListMethodTree.previousLine += OnRecorderDetaching;
        }

        /// <summary>Array of upstream parts that can be connected to Recorders.</summary>
        private static readonly GroupScopeMethodTree[] upstreamParts = GroupScopeMethodTree.JoinView.ToArray();
        /// <summary>Array used when the sample rate is None.</summary>
        private static readonly GroupScopeMethodTree[] noUpstreamParts = new GroupScopeMethodTree[0];

        /// <summary>
        /// Every rate except HD and DoubleHD, None included, gives zero, and then every recorder
        /// gets an empty block.
        /// </summary>
        private static uint GetPathsPerRecorder(SampleRate sampleRate)
        {
            switch (sampleRate)
            {
                case SampleRate.DoubleHD:
                    // 64 default rehearse mode upstream parts paths per Recorder.
                    return 0x40;
                case SampleRate.HD:
                    // 32 default rehearse mode upstream parts paths per Recorder.
                    return 0x20;
                default:
                    return 0;
            }
        }

        private void UpdatePathsPerRecorder(Client session)
        {
            PathsPerRecorder = GetPathsPerRecorder(session.SampleRate);
        }

        private uint PathsPerRecorder
        {
            get
            {
                return pathsPerRecorder;
            }
            set
            {
                // Returning on an unchanged value avoids reallocating every recorder on a repeated
                // rate event.
                if (pathsPerRecorder == value) return;
                pathsPerRecorder = value;
                ReallocateAll();
            }
        }
                     
        private void ReallocateAll()
        {
            // Each recorder has its own try, so one failed allocation does not stop the others.
            foreach (var recorder in GroupListMethodTree.AllocateBookmark)
            {
                try
                {
                    AllocateForRecorder(recorder);
                }
                catch (Exception ex)
                {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error reallocating parts of recorder: {0}.", ex.Message);
                }
            }
        }

        private void AllocateForRecorder(Recorder recorder)
        {
            lock(tableLock)
            {
                var before = recorder.ListStream.OrderToolbar;
                var after = GetUpstreamParts(recorder.RecorderNumber);

                // Blocks are contiguous and start at (number - 1) times the block size, so equal
                // length and the same first part mean the same block and nothing changes; an empty
                // before never matches, so a recorder with no parts is always reassigned.
                if (before.Length != 0 && before.Length == after.Length && before[0].DisableDirectory == after[0].DisableDirectory) return;

                recorder.ListStream.OrderToolbar = after;

                // An old part is cleared only if this recorder still owns it, because another
                // recorder may already hold it; after that, every new part is claimed for this
                // recorder.
                foreach (var h in before) if (recorderByUpstreamPart[h] == recorder) recorderByUpstreamPart[h] = null;
                foreach (var g in after) recorderByUpstreamPart[g] = recorder;
            }
        }

        private void ReleaseForRecorder(Recorder recorder)
        {
            lock (tableLock)
            {
                // Unlike AllocateForRecorder, this clears each part without checking which
                // recorder owns it.
                foreach (var downstreamCoupler in recorder.ListStream.OrderToolbar) recorderByUpstreamPart[downstreamCoupler] = null;
                recorder.ListStream.OrderToolbar = noUpstreamParts;
            }
        }

        private GroupScopeMethodTree[] GetUpstreamParts(int recorderNumber)
        {
            // Number zero gets no parts whatever the block size.
            if (recorderNumber == 0) return noUpstreamParts;
            // For example, at HD (32 per recorder) recorder 3 gets upstreamParts[64] to [95]; a
            // block that runs past the array end, or a negative number, makes Array.Copy throw,
            // and the callers trace that.
            var pad = (recorderNumber-1)*PathsPerRecorder;
            var aat = new GroupScopeMethodTree[PathsPerRecorder];
            Array.Copy(upstreamParts, pad, aat, 0, PathsPerRecorder);
            return aat;
        }
        /// <summary>
        /// The sender is cast to Client to read the new rate, and unlike the recorder handlers this
        /// one has no try.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e) { UpdatePathsPerRecorder((Client) sender); }

        private void OnRecorderAttached(object sender, RecorderEventArgs e)
        {
            try
            {
                var recorder = e.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" attached.", recorder);
                // Subscribing before allocating means that later number changes reallocate this
                // recorder too.
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
                AllocateForRecorder(recorder);
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling attachment of recorder: {0}.", ex.Message);
            }
        }

        private void OnRecorderDetaching(object sender, RecorderEventArgs e)
        {
            try
            {
                var recorder = e.Recorder;
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Recorder \"{0}\" detached.", recorder);
                // Unsubscribing first means that later number changes of this recorder no longer
                // reach the allocator.
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                ReleaseForRecorder(recorder);
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling detachment of recorder: {0}.", ex.Message);
            }
        }

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            try
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "Got \"recorder number changed\" {0}.", e);
                // The sender is the recorder whose number changed, and its new number is read from
                // the recorder itself rather than from the event arguments.
                AllocateForRecorder((Recorder)sender);
            }
            catch (Exception ex)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Error, 0, "Error handling Recorder number change: {0}.", ex.Message);
            }
        }
    }
}
