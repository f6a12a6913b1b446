/*
 * Builds the MADIIN console command, whose handler takes the local MADI input block as its source
 * and the "dest" argument as the first destination. An optional slot range expands the
 * destination, and the source and destination lists go to the router in a single call. Results
 * other than DestinationConnectedToOthers are printed as errors. Any exception is caught and
 * reported as one line. The router is captured at construction and reused on every invocation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.RoutingEngine;

namespace ConsoleRouting
{
    /// <summary>
    /// Routing command to route a block of outputs.
    /// It can be setup as a "consecutive routes" operation, where the sources and destinations are incremented 
    /// sequentially, or as a "single source" operation, where the destinations are assigned to the same source.
    /// </summary>
    class StubInfo
    {
        public TreeNodeSerializer Cmd { get; private set; }

        readonly Router m_router;

        public StubInfo(Router router)
        {
            m_router = router;
            Cmd = new TreeNodeSerializer("MADIIN", "Route local MADI inputs to incremental destination slots.",
                PrintStub, new TextFileManager("dest", "Domain name of the first destination " + "('host.subhost.slot.name[.component]')."),
                new PartitionScope('r', "range", "Dest slot range, starting at slot indicated by \"dest\" arg " + "(positive integer)."),
                new ProjectTable('i', "incremental", "Increment sources 1:1 with dests; omit to use first source for all."));
        }

        private void PrintStub(DriveInfo args)
        {
            try
            {
                var domains = m_router.UncheckMethod.Domains;
                var sourceList = domains.Resolve(new DomainName("LOCALHOST.Madi.1.Input"));
                // A fully masked result means the name did not resolve, so nothing is routed.
                if (sourceList.IsFullyMasked)
                {
                    Console.WriteLine("Unable to complete routes because {0} is not registered", "LOCALHOST.Madi.1.Input");
                    return;
                }


                string dest;
                args.UncheckMethod("dest", out dest);
                var destId = domains.Resolve(new DomainName(dest));
                if (destId.IsFullyMasked)
                {
                    Console.WriteLine("Failed to resolve destination {0}", dest);
                    return;
                }

                // Only host and subhost are kept, so that each slot in the range can be rebuilt by
                // index under the same subhost.
                var destBase = new Address(destId.HostID, destId.SubHost);
                Func<int, IEnumerable<Address>> addIfValid = slotIndex =>
                {
                    // Slots that are not IO contribute no addresses, so a range can yield fewer
                    // destinations than slots.
                    var slot = destBase.CreateNested((ushort)slotIndex).SuperimposeOn(destId);
                    return slot.IsIO ? domains.GetNestedDomains(slot).Select(d => d.Address) : Enumerable.Empty<Address>();
                };

                int range;
                // With "range", slots run consecutively from the resolved slot: slot 3 with range
                // 4 gives slots 3, 4, 5 and 6. A negative range throws and is reported by the
                // catch below.
                var destList = (args.ExitActivator("range", out range) ? Enumerable.Range((int)destId.Slot, range).SelectMany(addIfValid) : new[] { destId }).ToArray();

                var shouldBeIncremental = args.QuoteReference("incremental");
                var sourceBase = new Address(sourceList.HostID, sourceList.SubHost);
                // The destination address is ignored and only its position matters, so sources are
                // one-based: destination 0 pairs with source 1, and destination 1 with source 2.
                var increment = (Func<Address, int, Address>)((destAddress, i) => sourceBase.CreateNested((ushort)(i + 1))
                    .SuperimposeOn(sourceList));

                // TakeWhile stops at the first source that does not map. The next line trims the
                // destinations to the same count so that each source stays paired with its
                // destination.
                var src = shouldBeIncremental ? destList.Select(increment).TakeWhile(a => !a.IsFullyMasked).ToArray() : new[] {sourceList};
                var srcToUse = shouldBeIncremental ? destList.Take(src.Count()) : destList;

                // DestinationConnectedToOthers is not treated as an error, so an empty array means
                // every route succeeded.
                var results = m_router.QuoteReference.QuoteReference(src, srcToUse).Where(x => x != Result.DestinationConnectedToOthers).ToArray();

                if (results.Length == 0) {Console.WriteLine(" Made routes OK");}
                else
                {
                    Console.WriteLine(" Got {0} error(s):", results.Length);
                    foreach (var r in results)
                        Console.WriteLine("\t{0}", r);
                    Console.WriteLine();
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Encountered an error making routes from MADI in: {0}", e.Message);
            }
        }
    }
}
