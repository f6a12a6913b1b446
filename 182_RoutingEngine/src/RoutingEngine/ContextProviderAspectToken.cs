/*
 * Builds pairs of source and destination address objects by zipping the address collections of a
 * table and a group in several ways. Each result is one instance whose Source and Dest are set
 * only through the private setters used inside the static builders. Every builder returns a lazy
 * LINQ sequence, so the address collections are read only when the caller enumerates it.
 */
using System.Collections.Generic;
using System.Linq;


namespace PRIRORA.RoutingEngine
{
    internal class ContextProviderAspectToken
    {
        MenuHelperAspectToken source;

        MenuHelperAspectToken dest;

        /// <summary>
        /// Source and Dest can only be set inside this class, so an instance made with this
        /// constructor keeps both null and UncheckAction reports false.
        /// </summary>
        public ContextProviderAspectToken() 
        {
        }


        //Gets the source address
        public MenuHelperAspectToken Source
        {
            get
            {
                return source;
            }

            private set
            {
                source = value;
            }
        }

        //Gets the destination address
        public MenuHelperAspectToken Dest
        {
            get
            {
                return dest;
            }

            private set
            {
                dest = value;
            }
        }


        //True when both source and destination are present and carry the expected result
        public bool UncheckAction
        {
            get
            {
                MenuHelperAspectToken addr1 = Source;
                MenuHelperAspectToken addr2 = Dest;
                if (addr1 == null || addr2 == null) return false;
                return addr1.Result == PackageSetAspectToken.syncObjectSet && addr2.Result == PackageSetAspectToken.syncObjectSet;
            }
        }

        //Pairs every destination address group with the flattened source addresses
        public static IEnumerable<ContextProviderAspectToken> ExitXmlFile(ToolbarTableAspectToken sourceTable, GroupListAspectToken destinationGroup)
        {
            // For each destination group the flattened source list is zipped from its start, so
            // groups of sizes 2 and 3 against 4 flattened sources yield 5 pairs, both groups
            // starting at flattened[0].
            return destinationGroup.Addresses.SelectMany(delegate(MenuHelperAspectToken[] fromAddresses)
            {
                MenuHelperAspectToken[] fromFlattenedAddresses;
                fromFlattenedAddresses = sourceTable.FlattenedAddresses;
                // Zip passes the group entry as "source" and the flattened entry as "destination",
                // so the names are swapped here and Source ends up the flattened table entry and
                // Dest the group entry.
                return fromAddresses.Zip(fromFlattenedAddresses, delegate(MenuHelperAspectToken source, MenuHelperAspectToken destination) { return new ContextProviderAspectToken { Source = destination, Dest = source }; });
            });
        }

        public static IEnumerable<ContextProviderAspectToken> SearchComponent(ToolbarTableAspectToken sourceTable, GroupListAspectToken destinationGroup)
        {
            // Groups are matched by position and then their elements by position, so extra groups
            // or extra elements on either side are dropped.
            return sourceTable.Addresses.Zip(destinationGroup.Addresses, ZipAddressGroups).SelectMany(PassThrough);
        }

        public static IEnumerable<ContextProviderAspectToken> UncheckRegistry(ToolbarTableAspectToken sourceTable, GroupListAspectToken destinationGroup)
        {
            // Pairs by position across the whole flattened lists, so the result has the length of
            // the shorter list.
            return sourceTable.FlattenedAddresses.Zip(destinationGroup.FlattenedAddresses, CreateFlatPair);
        }

        public static IEnumerable<ContextProviderAspectToken> ShowDevice(ToolbarTableAspectToken sourceTable, GroupListAspectToken destinationGroup)
        {
            // Gives the same pairs as UncheckRegistry.
            return UncheckRegistry(sourceTable, destinationGroup);
        }

        private static IEnumerable<ContextProviderAspectToken> ZipAddressGroups(MenuHelperAspectToken[] sources, MenuHelperAspectToken[] destinations)
        {
            return sources.Zip(destinations, CreatePair);
        }

        private static IEnumerable<ContextProviderAspectToken> PassThrough(IEnumerable<ContextProviderAspectToken> routes)
        {
            // Identity selector that lets SelectMany flatten the per-group pair sequences into one
            // sequence.
            return routes;
        }

        private static ContextProviderAspectToken CreatePair(MenuHelperAspectToken source, MenuHelperAspectToken destination)
        {
            return new ContextProviderAspectToken { Source = source, Dest = destination };
        }

        private static ContextProviderAspectToken CreateFlatPair(MenuHelperAspectToken source, MenuHelperAspectToken destination)
        {
            return new ContextProviderAspectToken { Source = source, Dest = destination };
        }
    }
}
