/*
 * Hands the imported client and routing context to the rehearsal environment through a shared
 * composition part, then sets up rehearsal paths for that client. FormQueueDatabaseEditor turns
 * each displayed regular of each regularity into a path and finds its slot under the regularity's
 * sub-host. DatabaseServiceDatabaseEditor then supplies that slot's paired send and return
 * components. Each pair takes the next resource from one enumerator; running out stops the walk,
 * and otherwise leftover resources are released with nulls. IconFactoryDatabaseEditor pairs
 * recorder inputs with outputs and registers them as affinities.
 */
using System.ComponentModel.Composition;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib.Composition;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace RehearseMode
{
    /// <summary>
    /// The shared creation policy makes the container build one instance, so JoinCondition runs
    /// once per container, and both imports are required.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal class MenuItemSetDatabaseEditor : ServerBootstrapComponent
    {
        [ImportingConstructor]
        private MenuItemSetDatabaseEditor([Import(AllowDefault = false)] Client client, [Import(AllowDefault = false)] IRoutingContext routingContext)
        {
            RehearsalEnvironment.JoinCondition(client, routingContext);
        }
    }
    internal sealed class FormQueueDatabaseEditor : IDisposable
    {
        private readonly Client client;
        private readonly IEnumerator<ImageSerializerDatabaseEditor> resources;
        private readonly HashSet<PathId> addedPaths = new HashSet<PathId>();
        public FormQueueDatabaseEditor(Client client)
        {
            this.client = client;
            resources = ImageSerializerDatabaseEditor.ExtractBuilder.GetEnumerator();
            bool exhausted = false;
            foreach (AssignerRegularity regularity in client.RehearsalPathsSpecifier.Regularities)
            {
                if (!ConfigurePathsOfRegularity(regularity))
                {
                    exhausted = true;
                    break;
                }
            }
            if (!exhausted)
            {
                // Resources that received no path pair are still called once each, with a null
                // path and pair, so every resource in the sequence is visited exactly once.
                while (resources.MoveNext())
                {
                    resources.Current.DisconnectToolbox(null, null);
                }
            }
            // Once the enumerator is dropped, AssignPathComponentsToRehearsalSlots must not run
            // after construction, since it dereferences it whenever a slot yields pairs.
            resources = null;
        }
        /// <summary>
        /// Returns false only when resources ran out. All stops at the first false, so later
        /// regulars are skipped, and a regularity with no displayed regulars yields true. The stop
        /// trace is written even if an exception escapes.
        /// </summary>
        private bool ConfigurePathsOfRegularity(AssignerRegularity regularity)
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Start, 0, "ConfigurePathsOfRegularity {0}.", regularity);
            try
            {
                SubHost subHost = client.RehearsalPathsSpecifier.GetSubHostMappedToRegularity(regularity);
                // A regularity without a sub-host cannot produce slot addresses, so it aborts the
                // whole constructor instead of being skipped.
                if (subHost == null)
                { throw new ArgumentException("No sub-host", "regularity"); }
                Address subHostAddress = subHost.Address;
                return client.RehearsalPathsSpecifier.GetDisplayedRegulars(regularity)
                    .Select(delegate(int regular) { return new PathId { Regularity = regularity, Regular = regular, Location = client.AssignerFunctionLocation }; })
                    .All(delegate(PathId path) { return AssignPathComponentsToRehearsalSlots(subHostAddress, path); });
            }
            finally { RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Stop, 0, "ConfigurePathsOfRegularity {0}.", regularity); }
        }
        private bool AssignPathComponentsToRehearsalSlots(Address subHostAddress, PathId path)
        {
            // The regular number is the slot's hardware index under the sub-host; for example,
            // regular 3 under sub-host A gives A's nested address 3.
            Address slotAddress = subHostAddress.CreateNested((ushort)path.Regular, IoStyle.Hardware);
            Slot slot = RehearsalEnvironment.DisconnectStub.GetDomain(slotAddress) as Slot;
            if (slot == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} maps to no domain.", path);
                return true;
            }

            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "AssignPathComponentsToRehearsalSlots: {0} mapped to \"{1}\".",
                path, slot);
            // The path is recorded before its pairs are looked up, so a slot without send/return
            // pairs still counts as added, and a repeated path throws here.
            AddPath(path);
            PairedIO[] pathIOs = DatabaseServiceDatabaseEditor.InsertXmlFile(slot);
            if (pathIOs == null)
            { return true; }
            // Each pair takes the next resource in order, and pairs already handed out stay
            // assigned if a later pair finds no resource left.
            foreach (PairedIO pathIO in pathIOs)
            {
                if (!resources.MoveNext())
                {
                    RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Information, 0, "AssignPathComponentsToRehearsalSlots: exhausted resources at {0}.", path);
                    return false;
                }
                resources.Current.DisconnectToolbox(path, pathIO);
            }
            return true;
        }
        private void AddPath(PathId path)
        {
            if (addedPaths.Contains(path))
            { throw new InvalidOperationException(String.Format("{0} has already been added", path)); }
            addedPaths.Add(path);
        }
        /// <summary>
        /// Matches on Regularity and Regular only, so a path that differs just in Location still
        /// counts as added.
        /// </summary>
        public bool SortStream(PathId path)
        { return addedPaths.Any(delegate(PathId added) { return added.Regularity == path.Regularity && added.Regular == path.Regular; }); }
        public void Dispose()
        { Dispose(true); }
        private void Dispose(bool disposing)
        { if (disposing) { addedPaths.Clear(); } }
    }
    internal static class IconFactoryDatabaseEditor
    {
        internal const int outputID = 1;
        /// <summary>
        /// Returns a pair only when the recorder has both an input and an output on the channel;
        /// otherwise it returns null.
        /// </summary>
        public static PairedIO ExtractControl(this IProvidesRecorderIO recorder, ushort channel)
        {
            Domain input = recorder.GetInput(channel);
            if (input == null)
            { return null; }
            Domain output = recorder.GetOutput(channel);
            if (output == null)
            { return null; }
            return new PairedIO { Input = input.Address, Output = output.Address };
        }
        /// <summary>
        /// Pairs inputs and outputs by position; Zip stops at the shorter sequence, so any
        /// unmatched extras are dropped.
        /// </summary>
        public static IEnumerable<PairedIO> EnableQueue(this IProvidesRecorderIO recorder)
        { return recorder.Inputs.Zip(recorder.Outputs, delegate(Domain input, Domain output) { return new PairedIO { Input = input.Address, Output = output.Address }; }); }
        public static void InsertXmlFile(this IProvidesRecorderIO recorder, IRegistersAffinities affinities)
        {
            foreach (PairedIO pathIO in EnableQueue(recorder))
            {
                affinities.Register(pathIO.Input, pathIO.Output);
                // Besides the pair itself, the outputID sub-address under each side is registered
                // too; for example, input X with output Y also registers X/1 with Y/1.
                affinities.Register(pathIO.Input.CreateNested((ushort)outputID, IoStyle.Hardware), pathIO.Output.CreateNested((ushort)outputID, IoStyle.Hardware));
            }
        }
    }
    internal static class DatabaseServiceDatabaseEditor
    {
        private const string RecordKeyword = "Record";
        private const string SendKeyword = "Send";
        private const string ReturnKeyword = "Return";
        /// <summary>
        /// Returns null when the slot lacks a record send or record return Io, or when either has
        /// no components; otherwise it returns one pair per component.
        /// </summary>
        public static PairedIO[] InsertXmlFile(this Slot slot)
        {
            Io send;
            Io returnIO;
            if (!GetPathSendAndReturnIO(slot, out send, out returnIO))
            { return null; }
            return PairComponents(send, returnIO);
        }
        private static Domain[] SubDomainsOf(this Domain domain)
        { return RehearsalEnvironment.DisconnectStub.GetSubDomains(domain.Address, IoStyle.Hardware, default(Signals)); }
        private static bool GetPathSendAndReturnIO(Slot slot, out Io send, out Io returnIO)
        {
            RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\").", slot);
            send = returnIO = null;
            // Names are matched with case-sensitive substring tests, so a sub-domain named, for
            // example, "RecordSend" qualifies as both record and send.
            Domain[] recordDomains = SubDomainsOf(slot).Where(delegate(Domain domain) { return domain.Name.Contains(RecordKeyword); }).ToArray();
            if (recordDomains.Length == 0)
            { return false; }
            // Only the first record domain whose name contains the keyword is considered; if it is
            // not an Io, the slot is rejected even when a later match is one.
            send = recordDomains.FirstOrDefault(delegate(Domain domain) { return domain.Name.Contains(SendKeyword); }) as Io;
            if (send == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record send.", slot);
                return false;
            }
            returnIO = recordDomains.FirstOrDefault(delegate(Domain domain) { return domain.Name.Contains(ReturnKeyword); }) as Io;
            if (returnIO == null)
            {
                RehearsalEnvironment.Trace.TraceEvent(TraceEventType.Verbose, 0, "GetPathSendAndReturnIO(\"{0}\") path has no record return.", slot);
                return false;
            }
            return true;
        }
        private static PairedIO[] PairComponents(Io send, Io returnIO)
        {
            Address[] sendAddresses = SubDomainsOf(send).Select(delegate(Domain domain) { return domain.Address; }).ToArray();
            if (sendAddresses.Length == 0)
            { return null; }
            Address[] returnAddresses = SubDomainsOf(returnIO).Select(delegate(Domain domain) { return domain.Address; }).ToArray();
            if (returnAddresses.Length == 0)
            { return null; }
            if (sendAddresses.Length != returnAddresses.Length)
            { throw new InvalidOperationException(String.Format("Mismatched component counts: {0} in send whereas {1} in return.", sendAddresses.Length, returnAddresses.Length)); }
            // Send components become outputs and return components become inputs, matched by
            // index: sends [s0, s1] and returns [r0, r1] give (Output s0, Input r0) and (Output
            // s1, Input r1).
            return sendAddresses.Zip(returnAddresses, delegate(Address sendAddress, Address returnAddress) { return new PairedIO { Output = sendAddress, Input = returnAddress }; }).ToArray();
        }
    }
}
