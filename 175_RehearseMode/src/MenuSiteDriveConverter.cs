/*
 * Spreads the rehearsal slots yielded by DialogStackDriveConverter.DisposeStream over the IO pairs
 * of every displayed regular, regularity by regularity, and keeps the PathIds that were set up so
 * QuoteActivity can answer membership queries. The constructor does all the work: it walks the
 * slot enumerator once, hands one slot to each IO pair, and then drops the enumerator. Slots left
 * over are deployed with null only when every regularity fitted. Dispose only empties the PathId
 * set.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;

namespace RehearseMode
{
    internal sealed class MenuSiteDriveConverter : IDisposable
    {
        readonly PRIRORA.RehearseMode.RehearseModeClient _rehearseModeClient;
        /// <summary>
        /// Checked by AddPathId so each PathId is recorded at most once.
        /// </summary>
        readonly HashSet<PRIRORA.RehearseMode.PathId> _pathIds = new HashSet<PRIRORA.RehearseMode.PathId>();

        /// <remarks>
        /// _resources is the source of available slots.
        /// A slot taken from _resources is reserved exclusively for a single IO pair.
        /// </remarks>
        IEnumerator<DialogStackDriveConverter> _resources;

        public MenuSiteDriveConverter(PRIRORA.RehearseMode.RehearseModeClient rehearseModeClient)
        {
            PriroraAssert.Assert(rehearseModeClient != null, "rehearseModeClient is null.");

            _rehearseModeClient = rehearseModeClient;

            // One shared enumerator, so each MoveNext permanently consumes a slot across all
            // regularities.
            _resources = DialogStackDriveConverter.DisposeStream.GetEnumerator();

            var success = true;
            foreach (AssignerRegularity regularity in _rehearseModeClient.RehearsalPathsSpecifier.Regularities)
            {
                if (!this.ConfigurePathsOfRegularity(regularity))
                {
                    success = false;
                    // Stops at the first regularity that ran out of slots; later regularities are
                    // not configured.
                    break;
                }
            }

            if (success)
            {
                // Deploys every remaining slot with a null path and null pair, and happens only on
                // full success. Example: with 3 slots and two paths of 2 pairs each, the second
                // path runs out at its second pair, so success is false and this loop is skipped.
                while (_resources.MoveNext())
                    _resources.Current.DeployCommand(null /*pathId*/, null /*pairedIO*/);
            }

            // The enumerator is needed only during construction; nothing after this line reads it.
            _resources = null;
        }

        private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
        {
            PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Start,
                0,
                "ConfigurePathsOfRegularity {0}.", regularity);
            // The finally block traces Stop even when the ArgumentException below leaves the
            // constructor.
            try
            {
                var subHost =
                    _rehearseModeClient.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
                if (subHost == null)
                    throw new ArgumentException("No sub-host", "regularity");

                // Because Select is lazy and All stops at the first false, PathIds past an
                // exhausting regular are never built or assigned.
                var address = subHost.Address;

                // obtain regulars, make PathId for each and assign made PathId to resources
                return _rehearseModeClient.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity)
                    .Select(r => new PRIRORA.RehearseMode.PathId
                                 {
                                     Regularity = regularity,
                                     Regular = r,
                                     Location =
                                         _rehearseModeClient.RehearsalPathsSpecifier
                                             .AssignerFunctionLocation
                                 })
                    .All(pathId => this.AssignPathComponentsToRehearsalSlots(address, pathId));
            }
            finally
            {
                PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Stop,
                    0,
                    "ConfigurePathsOfRegularity {0}.", regularity);
            }
        }

        /// <summary>
        /// Assigns the IO pairs of the slot a pathId maps to to rehearsal resources.
        /// Returns false when the resources are exhausted.
        /// </summary>
        private bool AssignPathComponentsToRehearsalSlots(
            Address regularAddress,
            PRIRORA.RehearseMode.PathId pathId)
        {
            //
            // find and take a slot
            //

            var address = regularAddress.CreateNested(
                (ushort)pathId.Regular,
                RoutingAssignerArgs.IoStyle.DeviceDirected);

            var domain = NetManager.Instance.Domains.GetDomain(address);
            var rehearsalDriver = domain as Slot;
            // An address with no Slot behind it is skipped and returns true, so it does not count
            // as exhaustion.
            if (rehearsalDriver == null)
            {
                PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(
                    TraceEventType.Verbose,
                    0,
                    "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", pathId);
                return true;
            }

            PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(
                TraceEventType.Verbose,
                0,
                "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".", pathId, rehearsalDriver);

            // Recorded before the pairs are known, so a path with no pairs, or one cut short by
            // exhaustion, is still reported by QuoteActivity; a duplicate throws here.
            this.AddPathId(pathId);
            var pairedIO = ActivityQueueDriveConverter.CleanAspect(rehearsalDriver);
            // A null result means no pairs and no slots consumed, which still counts as success.
            if (pairedIO == null)
                return true;

            //
            // fill available resources
            //

            foreach (var io in pairedIO)
            {
                if (!_resources.MoveNext())
                {
                    PRIRORA.RehearseMode.RehearsalEnvironment.Trace.TraceEvent(
                        TraceEventType.Information,
                        0,
                        "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", pathId);
                    // Pairs of this path already given slots keep them; only the rest go unserved.
                    return false;
                }

                _resources.Current.DeployCommand(pathId, io);
            }

            return true;
        }

        /// <summary>
        /// Adds a pathId to this instance.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// This instance already contains the pathId.
        /// </exception>
        private void AddPathId(PRIRORA.RehearseMode.PathId pathId)
        {
            PriroraAssert.Assert(pathId != null, "pathId is null.");

            if (_pathIds.Contains(pathId))
            {
                throw new InvalidOperationException(string.Format("{0} has already been added", pathId));
            }

            _pathIds.Add(pathId);
        }

        /// <summary>
        /// Indicates whether this instance contains a particular regular.
        /// </summary>
        public bool QuoteActivity(PRIRORA.RehearseMode.PathId pathId)
        {
            // Compares only Regularity and Regular, ignoring Location, with a linear scan of the
            // set.
            return _pathIds.Any(
                knownId => knownId.Regularity == pathId.Regularity && knownId.Regular == pathId.Regular);
        }

        /// <summary>
        /// Releases all resources used by an instance of the
        /// <see cref="MenuSiteDriveConverter"/> class.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private void Dispose(bool disposing)
        {
            // No finalizer calls this with false, so the set is always cleared on Dispose.
            if (disposing)
                _pathIds.Clear();
        }
    }

}
