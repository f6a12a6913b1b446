/*
 * Turns Domain entries or existing routing tokens into records that pair a DSP object with its I/O
 * Net domain name, and formats lists of those records. BitmapTable does the conversion through its
 * store and the shared name lookup, and returns null when nothing matches. StreamEditor pads each
 * name to the longest name in the list so the parenthesised objects line up. Records compare by
 * value, so callers can deduplicate them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.RoutingEngine;

namespace DspIO
{
    public static class ConfigCollection
    {
        /// <summary>
        /// Returns the longest string. Because OrderByDescending is a stable sort, a tie goes to
        /// the earliest string, and an empty sequence yields null.
        /// </summary>
        public static string AttachFile(this IEnumerable<string> lines)
        {
            return lines.OrderByDescending(queryID => queryID.Length).FirstOrDefault();
        }
    }

    class StreamEditor
    {
        public ushort Justification { get; set; }

        public string AttachFile<queryID>(ProcessEventArgs<queryID> port) where queryID : class, StreamSerializerAspectToken
        {
            string glyph = port.DomainName.ToString();
            // This is int arithmetic, so a name longer than the width gives a negative count and
            // no padding. For example, width 10 and name "abc" give 7 spaces.
            int spaces = Justification - glyph.Length;
            string padding = spaces > 0 ? new string(' ', spaces) : string.Empty;
            return string.Format("{0}{1} ({2})", glyph, padding, port.DspObject);
        }

        /// <summary>
        /// Makes two passes over results: the first finds the longest name and fixes the width, and
        /// the second formats every record at that width. The second Select is lazy, so lines are
        /// produced as the caller enumerates them.
        /// </summary>
        public static IEnumerable<string> AttachFile<queryID>(IList<ProcessEventArgs<queryID>> results) where queryID : class, StreamSerializerAspectToken
        {
            string longestDomainName = results.Select(ReduceSelection).AttachFile();
            var formatter = new StreamEditor { Justification = (ushort)longestDomainName.Length };
            return results.Select(formatter.AttachFile);
        }

        private static string ReduceSelection<queryID>(ProcessEventArgs<queryID> indices) where queryID : class, StreamSerializerAspectToken
        {
            return indices.DomainName.ToString();
        }
    }

    class ProcessEventArgs<T0> : IEquatable<ProcessEventArgs<T0>> where T0 : class, StreamSerializerAspectToken
    {
        public RoutingEngine.ToolboxDesignerAspectToken<T0> DspObject { get; private set; }
        public DomainName DomainName { get; private set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as ProcessEventArgs<T0>);
        }

        public bool Equals(ProcessEventArgs<T0> other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares both members by value, so two records built separately for the same object
            // and domain count as equal, which Distinct relies on.
            return Equals(DspObject, other.DspObject) && Equals(DomainName, other.DomainName);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Mixes the two hashes with the multiplier 397. Unchecked lets the multiply wrap
                // instead of throwing, and a null member contributes 0.
                return ((DspObject != null ? DspObject.GetHashCode() : 0) * 397) ^
                       (DomainName != null ? DomainName.GetHashCode() : 0);
            }
        }

        public override string ToString()
        {
            return string.Format("{0} ({1} [leg {2}])", DomainName, DspObject.ClearFunction, DspObject.ExtractVector);
        }

        public class BitmapTable
        {
            readonly ProcessServiceAspectToken<T0> Table;
            public BitmapTable(ProcessServiceAspectToken<T0> Table)
            {
                this.Table = Table;
            }

            public static NetManager lookupTable { get { return Router.EditImage.SortTemplate; } }

            /// <summary>
            /// Returns null when the store has no plugin at the domain's address. Otherwise it
            /// pairs the looked-up name with a new token built from the plugin and the index the
            /// store reported.
            /// </summary>
            public ProcessEventArgs<T0> ReduceSelection(Domain queryID)
            {
                T0 plugin;
                int pluginIndex;
                if ((plugin = Table.SearchComponent(queryID.Address, out pluginIndex)) == null)
                {
                    return null;
                }

                return new ProcessEventArgs<T0>
                {
                    DomainName = lookupTable.Lookup(queryID.Address),
                    DspObject = new RoutingEngine.ToolboxDesignerAspectToken<T0>(plugin, pluginIndex)
                };
            }

            public ProcessEventArgs<T0> ReduceSelection(RoutingEngine.ToolboxDesignerAspectToken<T0> result)
            {
                // Maps the token's object back to its address in the store; a fully masked address
                // means there is no mapping and yields null.
                Address address = Table.ExitXmlFile(result.ClearFunction);
                if (address.IsFullyMasked)
                {
                    return null;
                }

                // A non-component address is narrowed to the token's leg by nesting it with
                // ExtractVector, so the name looked up is the leg's own domain rather than its
                // parent's.
                if (!address.IsComponent)
                {
                    address = address.CreateNested((ushort)result.ExtractVector, IoStyle.None);
                }

                DomainName glyph = lookupTable.Lookup(address);
                return new ProcessEventArgs<T0>
                {
                    DomainName = glyph,
                    DspObject = result
                };
            }
        }
    }
}
