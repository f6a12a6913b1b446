/*
 * Defines the MADIIN console command, which routes the local MADI input to one or more
 * destinations. The constructor builds the command object with its three arguments and binds it to
 * RouteMadiInputs. That method resolves the MADI input and the destination and can expand the
 * destination over a slot range. It then uses either one source for all destinations or one source
 * per destination, submits a single routing request through the router and prints the results. Any
 * exception during this is caught and printed rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.RoutingEngine;

namespace ConsoleRouting
{
    class DiskAttribute
    {

        readonly Router router;

        public DiskAttribute(Router router)
        {
            this.router = router;
            const string commnadString = "MADIIN";
            const string desc = "Route local MADI inputs to incremental destination slots.";
            StoreSet storeSet = RouteMadiInputs;
            SolutionLoader[] arguments = { new ComponentCollection("dest",
                                                         "Domain name of the first destination ('host.subhost.slot.name[.component]')." ),
                                 new DockingPaneEventArgs('r', "range",
                                                    "Dest slot range, starting at slot indicated by \"dest\" arg (positive integer)." ),
                                 new SelectionConverter('i', "incremental",
                                                    "Increment sources 1:1 with dests; omit to use first source for all." ) };
            Cmd = new TeltanexScope(commnadString, desc, storeSet, arguments);
        }

        public TeltanexScope Cmd { get; private set; }

        void RouteMadiInputs(IconDesigner args)
        {
            try
            {
                DomainsManager domains = router.NavigateSolution.Domains;
                Address madiIn = domains.Resolve(new DomainName("LOCALHOST.Madi.1.Input"), RoutingAssignerArgs.IoStyle.Source);
                // A fully masked address is treated as a failed resolution, both here and for the
                // destination below.
                if (madiIn.IsFullyMasked)
                {
                    Console.WriteLine("Unable to complete routes because {0} is not registered", "LOCALHOST.Madi.1.Input");
                    return;
                }

                string destName;
                args.QuoteOptions("dest", out destName);
                Address dest = domains.Resolve(new DomainName(destName), RoutingAssignerArgs.IoStyle.Source);
                if (dest.IsFullyMasked)
                {
                    Console.WriteLine("Failed to resolve destination {0}", destName);
                    return;
                }

                // Host and subhost of the destination, the base from which each slot address in
                // the range is built.
                var destSubHost = new Address(dest.HostID, dest.SubHost);
                Func<int, IEnumerable<Address>> slotDestinations = slot =>
                {
                    Address slotAddress = destSubHost.CreateNested((ushort)slot, RoutingAssignerArgs.IoStyle.Source).SuperimposeOn(dest);
                    // Slots that are not IO yield nothing, so gaps in the range are skipped rather
                    // than causing a failure.
                    if (!slotAddress.IsIO)
                        return Enumerable.Empty<Address>();

                    Domain[] nested = domains.GetNestedDomains(slotAddress, RoutingAssignerArgs.IoStyle.Source, Signals.None);
                    return nested.Select(d => d.Address);
                };

                int range;
                // With a range, the destinations are all nested domains of slots dest.Slot through
                // dest.Slot+range-1, e.g. slot 5 with range 3 covers slots 5, 6 and 7; without a
                // range only the given destination is used.
                Address[] dests = args.DisconnectDialog("range", out range)
                                      ? Enumerable.Range((int)dest.Slot, range).SelectMany(slotDestinations).ToArray()
                                      : new[] { dest };

                bool incremental = args.LoadControl("incremental");
                var sourceSubHost = new Address(madiIn.HostID, madiIn.SubHost);
                Func<int, Address> sourceForSlot
                    = slot => sourceSubHost.CreateNested((ushort)slot, RoutingAssignerArgs.IoStyle.Source).SuperimposeOn(madiIn);

                // Incremental mode pairs the first destination with MADI slot 1, the second with
                // slot 2 and so on, stopping at the first fully masked source; otherwise the
                // single resolved input feeds every destination.
                Address[] sources = incremental
                                        ? dests.Select((d, index) => sourceForSlot(index + 1))
                                               .TakeWhile(a => !a.IsFullyMasked)
                                               .ToArray()
                                        : new[] { madiIn };

                // Trimming the destinations to the number of sources keeps both lists the same
                // length, e.g. 10 destinations but only 8 valid sources leaves the last 2
                // unrouted.
                IEnumerable<Address> usedDests = incremental ? dests.Take(sources.Count()) : dests;

                MethodSiteRegistryTree site = router.QuoteOptions;
                var request = new PathEditorRegistryTree(sources, usedDests);
                request.Behaviour = ToolbarRegistryTree.urlList;
                Result[] results = site.SplitStore(request);

                // Any result other than Result.UpdatePort counts as an error and is printed on its
                // own line.
                Result[] errors = results.Where(r => r != Result.UpdatePort).ToArray();
                if (errors.Length == 0)
                {
                    Console.WriteLine(" Made routes OK");
                }
                else
                {
                    Console.WriteLine(" Got {0} error(s):", errors.Length);
                    foreach (Result error in errors)
                        Console.WriteLine("\t{0}", error);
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
