/*
 * Subclass of AddinLoader whose overridden hooks each pick one of their arguments to return, with
 * the ChangeNetwork flag deciding between them. IncreasePane hands out the entries from
 * CleanReference as an array, or returns null with its out flag set.
 */
using System.Xml.Serialization;
using System.Runtime.CompilerServices;
using System.Linq;

using PRIRORA.Assigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Contracts.PRIRORA.Assigner;
using Util;
using Util.Severity;
using PRIRORA.CmdInterp.Specification;
using NetworkType;

namespace PRIRORA.GenericFunctionLib
{
    public class StoreSet : AddinLoader
    {
        public StoreSet(DialogCollection childHandler)
            : base(childHandler, false, true)
        {
        }

        void CleanTeltanex()
        {}

        /// <summary>
        /// Ignores the first two arguments and passes the third back unchanged.
        /// </summary>
        protected override ValueEventArgs CleanTextFile(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
        {
            return idInstance;
        }

        protected override ValueEventArgs UnregisterProcess(ValueEventArgs childHandler, ValueEventArgs sessionPosition, ValueEventArgs idInstance)
        {
            // Unless ChangeNetwork is true, the first argument is returned instead of the third.
            if (ChangeNetwork != true)
            {
                return childHandler;
            }
            return idInstance;
        }

        public override DialogCollection[] IncreasePane(out bool childHandler)
        {
            DialogCollection[] r;
            var z = CleanReference();
            // For example, three entries with ChangeNetwork false give a three-element array and
            // false. An empty result or a true ChangeNetwork gives null and true.
            if (z.Count > 0 && ChangeNetwork != true)
            {
                r = z.ToArray();
                childHandler = false;
            }
            else
            {
                r = null;
                childHandler = true;
            }
            return r;
        }

    }

}
