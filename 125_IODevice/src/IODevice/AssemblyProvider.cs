/*
 * Exposes an enum-typed value held as a 16-bit host word in a bitfield, converting between the
 * enum and UInt16 in both directions. The constructor hands the bitfield, position and id to the
 * base, then applies the initial value through DeleteNode. Writes go through FreeTreeNode, which
 * converts with ClearQueue and passes the word to the bitfield, tracing an error if the bitfield
 * rejects it. Text input goes through PrintSelection, which parses an enum name or number before
 * calling RequestSet.
 */
using System;
using System.Diagnostics;
using PRIRORA.Severity;

namespace PRIRORA.IODevice
{
    public sealed class AssemblyProvider<childHandler> : WindowInfo<childHandler> where childHandler : struct
    {
        #region Constructors

        public
        AssemblyProvider(MenuDictionary q, ushort sessionPosition, string idInstance, childHandler userDataAvailable)
        : base(q, sessionPosition, idInstance) { DeleteNode(userDataAvailable); }

        #endregion

        #region Value conversion

        protected override bool ReducePartition(childHandler q,
                                        childHandler sessionPosition)
        {
            return q.Equals(obj: sessionPosition);
        }

        public override bool ClearQueue(childHandler q, out UInt16 sessionPosition)
        {
            // The enum's underlying number becomes the host word. A member whose value falls
            // outside 0 to 65535 makes ChangeType throw OverflowException instead of returning
            // false.
            Object converted = Convert.ChangeType(
                value: q,
                typeCode: TypeCode.UInt16);

            sessionPosition = (UInt16)converted;

            return true;
        }

        public override bool FreeAssembly(UInt16 q,
            out childHandler sessionPosition)
        {
            // Enum.ToObject accepts any number, so a word such as 7 with no matching member still
            // yields a value of the enum type.
            sessionPosition =
                (childHandler)Enum.ToObject(
                    enumType: typeof(childHandler),
                    value: q);

            return true;
        }

        #endregion

        protected override bool FreeTreeNode(childHandler q)
        {
            MenuDictionary bitfield = BitField;
            // With no bitfield attached there is nowhere to write, so the write is reported as
            // failed.
            if (bitfield == null) return false;
            UInt16 hostWord;
            if (!ClearQueue(q, out hostWord)) return false;
            if (!bitfield.ViewActivity(AddView, hostWord))
            {
                dataMap.TraceEvent(eventType: TraceEventType.Error,
                    id: 0,
                    format: "{0} SetValueInHost({1}): host word failed to write to bitfield",
                    args: new Object[] { this, q });
                return false;
            }
            return true;
        }

        public override void UpdateNode()
        {
            NetParameter = new PRIRORA.SolraLor.Parameters.EnumParameter<childHandler>(Name, this);
        }

        protected internal override bool PrintSelection(string q)
        {
            childHandler value;

            return Enum.TryParse(
                value: q,
                result: out value)
                       && RequestSet(value);
        }

        public override string PrintAspect { get { return Utils.PaneTokenPaneSite.DetachMenu(Enum.GetNames(typeof(childHandler)), false); } }

    }
}
