/*
 * Routes Dante audio, and removes routes, by turning addresses into registered Dante sources and
 * destinations and then handing the channel work to ControlSerializer. The overloads accept any
 * mix of addresses and resolved objects. Each address overload resolves what it was given and
 * falls through to the fully resolved overload. When a lookup misses, it traces a warning and
 * returns AudioSourceDoesNotExist or AudioDestDoesNotExist. With two addresses the source is
 * resolved first, so a missing source is reported even when the destination is missing too.
 * Registries and Trace come from the SignalRouter base, which is built over the Dante registry
 * singleton.
 */
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.DanteRouting;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteRouting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DeploymentStack : SignalRouter<IDanteAudioSource, IDanteAudioDest>
    {
        #region Constructors

        /// <summary>
        /// The constructor is private, so only MEF composition creates it. The base receives the
        /// Dante registry singleton and the imported Router.
        /// </summary>
        [ImportingConstructor]
        private DeploymentStack(Router router)
            : base(DanteIoRegistry.Instance, router)
        {
        }

        #endregion

        #region SignalRouter Overrides

        protected override SeverityTraceSource Trace
        {
            get { return DanteRoutingTraceSource.Trace; }
        }

        #endregion

        #region Instance Methods

        public Result TestEmulator(Address source, Address dest)
        {
            IDanteAudioSource audioSource = FindAudioSource(source);

            if (audioSource == null)
            {
                var result = Result.AudioSourceDoesNotExist;
                // The explicit name overrides CallerMemberName, so the log reads RouteSourceToDest
                // instead of TestEmulator.
                TraceFailure(source, result, "RouteSourceToDest");

                return result;
            }

            return TestEmulator(audioSource, dest);
        }

        public Result TestEmulator(Address source, IDanteAudioDest dest)
        {
            // The destination is checked before the source lookup, so a null destination fails the
            // assertion even when the source address is unknown.
            PriroraAssert.Assert(dest != null, "audioDest != null");

            IDanteAudioSource audioSource = FindAudioSource(source);

            if (audioSource == null)
            {
                var result = Result.AudioSourceDoesNotExist;
                TraceFailure(source, result, "RouteSourceToDest");

                return result;
            }

            return TestEmulator(audioSource, dest);
        }

        public Result TestEmulator(IDanteAudioSource audioSource, Address dest)
        {
            PriroraAssert.Assert(audioSource != null);

            IDanteAudioDest audioDest = FindAudioDest(dest);

            if (audioDest == null)
            {
                var result = Result.AudioDestDoesNotExist;
                TraceFailure(dest, result, "RouteSourceToDest");

                return result;
            }

            return TestEmulator(audioSource, audioDest);
        }

        public Result TestEmulator(IDanteAudioSource source, IDanteAudioDest audioDest)
        {
            // A new ControlSerializer is created for each call; it keeps no instance state between
            // calls.
            var command = new ControlSerializer();
            return command.EnableQueue(source, audioDest);
        }

        public Result ExtractBuilder(Address source, Address dest)
        {
            IDanteAudioSource audioSource = FindAudioSource(source);
            IDanteAudioDest audioDest;

            if (audioSource == null)
            {
                var result = Result.AudioSourceDoesNotExist;
                TraceFailure(source, result, "UnrouteSourceFromDest");

                return result;
            }

            audioDest = FindAudioDest(dest);

            if (audioDest == null)
            {
                var result = Result.AudioDestDoesNotExist;
                TraceFailure(dest, result, "UnrouteSourceFromDest");

                return result;
            }

            return ExtractBuilder(audioSource, audioDest);
        }

        public Result ExtractBuilder(Address source, IDanteAudioDest dest)
        {
            IDanteAudioSource audioSource = FindAudioSource(source);

            if (audioSource == null)
            {
                var result = Result.AudioSourceDoesNotExist;
                TraceFailure(source, result, "UnrouteSourceFromDest");

                return result;
            }

            return ExtractBuilder(audioSource, dest);
        }

        public Result ExtractBuilder(IDanteAudioSource audioSource, Address dest)
        {
            IDanteAudioDest audioDest = FindAudioDest(dest);

            if (audioDest == null)
            {
                var result = Result.AudioDestDoesNotExist;
                TraceFailure(dest, result, "UnrouteSourceFromDest");

                return result;
            }

            return ExtractBuilder(audioSource, audioDest);
        }

        public Result ExtractBuilder(IDanteAudioSource source, IDanteAudioDest audioDest)
        {
            PriroraAssert.Assert(audioDest != null, "audioDest != null");

            // If the destination is not subscribed to this source, there is nothing to remove, and
            // Pending is returned without touching the channel. Example: a destination subscribed
            // to A, unrouted from B, keeps its subscription to A.
            if (!audioDest.EnableQueue(source))
            {
                return Result.Pending;
            }

            var command = new ControlSerializer();
            // Clearing removes the destination's whole subscription, not just this one source.
            return command.InsertXmlFile(audioDest);
        }

        private IDanteAudioSource FindAudioSource(Address source)
        {
            int found;
            // The count output is ignored; only the returned source matters.
            var result = Registries.Sources.GetByAddress(source, out found);
            if (null == result)
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio source from '{0}'.", source);

            return result;
        }

        private IDanteAudioDest FindAudioDest(Address dest)
        {
            int found;
            var result = Registries.Dests.GetByAddress(dest, out found);
            if (null == result)
                Trace.TraceEvent(TraceEventType.Warning, 0, "Failed to recover a Dante audio dest from '{0}'.", dest);

            return result;
        }

        /// <summary>
        /// CallerMemberName would fill in the calling member's name, but every caller here passes
        /// an explicit name.
        /// </summary>
        private void TraceFailure(Address node, Result result, [CallerMemberName] string method = null)
        {
            Trace.TraceEvent(TraceEventType.Warning, 0, $"{method} failed: {result} ({node})");
        }

        #endregion
    }
}
