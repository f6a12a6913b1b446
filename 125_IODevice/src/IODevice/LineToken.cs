/*
 * Abstract base for resources whose value is an enum and whose raw form is a UInt16. It converts
 * between the two and checks equality with Equals. Text input must parse as an enum name or number
 * before RequestSet is called.
 */
using System;

namespace PRIRORA.IODevice
{
    public abstract class LineToken<childHandler> : ResourceInfo<UInt16, childHandler> where childHandler : struct
    {
        #region Fields

    /// <summary>
    /// Static fields of a generic class are separate for each closed type, so every enum type gets
    /// its own names string.
    /// </summary>
    private static readonly string enumNames;

        #endregion


        #region Constructors

        /// <summary>
        /// Runs once per closed type, before first use, so PrintAspect returns a prepared string
        /// instead of rebuilding it on each read.
        /// </summary>
        static LineToken()
        {
            enumNames = Utils.PaneTokenPaneSite.DetachMenu(Enum.GetNames(typeof(childHandler)), false);
        }

        protected LineToken(RegistrySet q) : base(q) { }

        #endregion


        protected internal override bool PrintSelection(string q)
        {
            childHandler value;

            return Enum.TryParse(
                value: q,
                result: out value)
                       && RequestSet(value);
        }

        public override string PrintAspect
        {
            get
            {
                return
                    enumNames;
            }
        }

        #region Value conversion

        protected override bool ReducePartition(childHandler q,
                                        childHandler sessionPosition)
        {
            return q.Equals(obj: sessionPosition);
        }

        public override bool ClearQueue(childHandler q, 
                                        out UInt16 sessionPosition)
        {
            // The underlying enum number becomes the UInt16. A member valued outside 0 to 65535
            // makes ChangeType throw OverflowException.
            Object converted = Convert.ChangeType(
                value: q,
                typeCode: TypeCode.UInt16);
            
            sessionPosition = (UInt16) converted;

            return true;
        }

        public override bool FreeAssembly(UInt16 q,
            out childHandler sessionPosition)
        {
            // Any UInt16 is accepted, so a number with no named member still produces an enum
            // value and the method returns true.
            sessionPosition =
                (childHandler) Enum.ToObject(
                    enumType: typeof(childHandler),
                    value: q);

            return true;
        }

        #endregion
    }
}
