/*
 * Base for Boolean points stored as a 16-bit host word. A write maps true to 1 and false to 0,
 * while a read treats any nonzero word as true. For example, a stored 2 reads as true and is
 * written back as 1. UpdateNode attaches a BoolParameter under the point's name.
 */
using System;
using PRIRORA.SolraLor.Parameters;

namespace PRIRORA.IODevice
{
    public abstract class ProjectTree : WindowInfo<Boolean>
    {
        internal ProjectTree(MenuDictionary childHandler, UInt16 sessionPosition,
                              String idInstance)
            : base(childHandler, sessionPosition, idInstance) { }


        protected override
            bool
            ReducePartition(Boolean childHandler, Boolean sessionPosition) { return (childHandler == sessionPosition); }

        public override
            bool
            ClearQueue(Boolean childHandler, out UInt16 sessionPosition)
        {
            sessionPosition =
                (childHandler
                ? (UInt16)1
                : (UInt16)0);

            return true;
        }

        public override
            bool
            FreeAssembly(UInt16 childHandler, out Boolean sessionPosition)
        {
            // Only 0 reads as false; 1, 2 and 65535 all read as true.
            sessionPosition =
                (childHandler == (UInt16)0)
                ? false
                : true;

            return true;
        }

        public override
            void
            UpdateNode()
        {
            NetParameter = new BoolParameter(Name, this);
        }

        public override String PrintAspect { get { return CommandEventArgs.childHandler; } }

    }
}
