/*
 * Extends AllocationSpecifier with a slot that may be assigned once and read only after that, plus
 * the node it is tied to.
 */
using System;
using System.Diagnostics.Contracts;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Connections;
using PRIRORA.SolraLor.Packets;
using PRIRORA.CmdInterp.Commands;
using PRIRORA.Severity;


namespace PRIRORA.RoutingEngine
{
    /// <summary>
    /// Allocation on a connection, with a slot that can be set once and the node it belongs to.
    /// </summary>
    public class OptionsStreamAspectToken : AllocationSpecifier
    {
        public OptionsStreamAspectToken(Connection connection, Signals signals) : base(connection, signals)
        {
        }


        /// <summary>
        /// Reading before the slot is set throws, and so does setting it a second time, even to the
        /// same value.
        /// </summary>
        public Int16 BatchBuildTemplate
        {
            get
            {
                if(! slot.HasValue)
                    throw new InvalidOperationException("Slot has not been set.");
                
                return (Int16) slot;
            }

            set
            {
                if (slot.HasValue)
                    throw new InvalidOperationException("Slot has already been set.");

                slot = value;
            }
        }



        /// <summary>
        /// Lets callers check for a slot before reading BatchBuildTemplate, which would otherwise
        /// throw.
        /// </summary>
        public Boolean SortPlugin
        {
            get
            {
                return slot.HasValue;
            }
        }


        Int16? slot;

        public AssistantListAspectToken Node
        {
            get
            {
                return node;
            }

            // Unlike the slot, the node can be replaced any number of times; it is null until
            // first set.
            internal set
            {
                node = value;
            }
        }

        AssistantListAspectToken node;
    }
}
