/*
 * Single shared MEF part that, for each given primary Blacklight port driver, finds its local
 * Blacklight terminal and registers the driver's routable sources and then its destinations there.
 * A DialogCollection built per driver supplies the two lists and is disposed once both
 * registrations are done. The private importing constructor leaves creation to the container.
 */
#region Using Directives

using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.Blacklight;
using PRIRORA.BulkIO;
using PRIRORA.DspIO;
using PRIRORA.SolraLor.Connections;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.UtilsLib;
using JetBrains.Annotations;

#endregion //Using Directives

namespace Blacklight
{
    /// <summary>
    /// Registers the MADI source and destination slots of
    /// PrimaryBlacklightPortDrivers with the routing engine.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class MenuItemHelper
    {
        private readonly LocalHostBlacklightConnectionFactory _sessionCollection;
        private readonly IBlacklightEnvironment _blacklightEnvironment;

        [ImportingConstructor]
        private MenuItemHelper(
            [NotNull] LocalHostBlacklightConnectionFactory managerCollection,
            [NotNull] IBlacklightEnvironment environment)
        {
            _sessionCollection = managerCollection;
            _blacklightEnvironment = environment;
        }

        /// <exception cref="Diagnostics.ThrowableAssertionException"><c>Diagnostic</c> unaccomplished.</exception>
        public void ChangeMemory(IEnumerable<PrimaryBlacklightPortDriver> blacklightPortDrivers)
        {
            PriroraAssert.Assert(blacklightPortDrivers != null);
            // Both the sequence and each of its elements are checked before the first
            // registration.
            PriroraAssert.Assert(PriroraAssert.ForAll(blacklightPortDrivers, blacklightPortDriver => blacklightPortDriver != null));

            foreach (var blacklightPortDriver in blacklightPortDrivers)
                RebuildPath(blacklightPortDriver);
        }

        /// <summary>
        /// This must be performed prior to registering active primary slots.
        /// </summary>
        private void RebuildPath(PrimaryBlacklightPortDriver primaryBlacklight)
        {
            PriroraAssert.Assert(primaryBlacklight != null);

            // The terminal is resolved once and shared by the source and destination
            // registrations.
            var locationSession = _sessionCollection.GetLocalBlacklightTerminal(primaryBlacklight);

            using (var dialogCollection = new DialogCollection(primaryBlacklight, _blacklightEnvironment))
            {
                // Reading ShowViewAndSaveStream builds the source list at this point, inside the
                // using block, so live-family trimming uses the sample rate current at this
                // moment.
                DspAudioSlotAssignmentRegistry.Sources.RegisterIncrementalAssignmentsAtTerminal<IDspSource>(locationSession,
                    dialogCollection.ShowViewAndSaveStream);

                // Destinations go to the same terminal and follow the same trimming rules as the
                // sources.
                DspAudioSlotAssignmentRegistry.Dests.RegisterIncrementalAssignmentsAtTerminal<IDspDest>(locationSession,
                    dialogCollection.CloneDeviceAndSaveStream);
            }
        }
    }
}
