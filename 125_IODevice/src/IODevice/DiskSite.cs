/*
 * Maps an enum-typed device parameter onto a 16-bit host register word. Values are encoded with
 * Convert.ChangeType to UInt16 and decoded with Enum.ToObject. Writes read the host from BitField,
 * encode the value, then store the word with CheckSolution at DisableImage. Text input is parsed
 * as an enum and then passed to RequestSet.
 */
using PRIRORA.CmdInterp;
using PRIRORA;
using System;
using System.Diagnostics;
using PRIRORA.SolraLor.Exceptions;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.IODevice
{
    /// <summary>
    /// Provides parameter realization for remote devices
    /// </summary>
    /// <typeparam name="TEnum">Device function</typeparam>
    public sealed class DiskSite<TEnum> : TreeNodeStack<TEnum> where TEnum : struct
    {
        #region Construction
        public DiskSite(DriveEventArgs asString, UInt16 integrity, string sessionCache, TEnum clientNetEntry)
            : base(asString, integrity, sessionCache)
        {
            // Runs after the base constructor, so the host, register and name are already given to
            // the base when the initial enum value is handed to DetachQueue.
            DetachQueue(clientNetEntry);
        }

        #endregion

        #region Imports
        #endregion

        #region Attributes
        #endregion

        #region Properties
        #endregion

        #region Methods

        override protected bool UpdatePane(TEnum value, TEnum comparand)
        {
            return value.Equals(comparand);
        }

        override public bool RegisterMethod(TEnum asString, out UInt16 integrity)
        {
            // The enum goes through IConvertible to UInt16. A value outside 0..65535, such as -1,
            // throws OverflowException rather than returning false.
            object e = Convert.ChangeType(asString, TypeCode.UInt16);
            integrity = (UInt16)e;

            return true;
        }
        
        /// <summary>
        /// Get translated enum object from register value
        /// </summary>
        /// <param name="integrity"></param>
        /// <param name="asString"></param>
        /// <returns>success (true) or failure (false)</returns>
        override public bool PublishFunction(UInt16 integrity, out TEnum asString)
        {
            // Enum.ToObject accepts any number, so a register word with no named member still
            // yields a TEnum value, and this path always reports success.
            asString = (TEnum)Enum.ToObject(typeof(TEnum), integrity);
            return true;
        }
        /// <summary>
        /// Set device parameter
        /// </summary>
        /// <param name="asString">Value to write to device</param>
        /// <returns>success/failure</returns>
        override protected bool InsertToolbox(TEnum asString)
        {
            // BitField is read once into a local, so the null check and the later write use the
            // same host reference.
            DriveEventArgs host = BitField;
            UInt16 function;

            /// Host interface has not been resolved
            if (host == null)
            {
                return false;
            }

            if (!RegisterMethod(asString, out function))
            {
                return false;
            }

            // A failed host write is logged as a warning naming this parameter and the value, then
            // reported as false.
            if (!host.CheckSolution(DisableImage, function))
            {
                Trace.TraceEvent(TraceEventType.Warning, 0, "{0} SetValueInHost({1}): host word failed to write to bitfield", this, asString);
                return false;
            }
            return true;
        }

        override public void ResolveView()
        {
            NetParameter = new EnumParameter<TEnum>(Name, this);
        }
        
        /// <summary>
        /// Set value of an read/write enum parameter
        /// </summary>
        /// <param name="tokenizedStr"></param>
        override protected internal bool QuoteComponent(string tokenizedStr)
        {
            TEnum value;
            // TryParse is case-sensitive and also accepts numeric text such as "3". Because of the
            // && short-circuit, RequestSet runs only when parsing succeeds.
            return Enum.TryParse<TEnum>(tokenizedStr, out value) && RequestSet(value);
        }

        override public string OrderEditor
        {
            get
            {
                // The option text is built from all member names of TEnum through the
                // ReduceSelection extension.
                return Enum.GetNames(typeof(TEnum)).ReduceSelection(false);
            }
        }
        #endregion
    }
}
