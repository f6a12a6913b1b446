#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

#endregion

namespace PRIRORA.IODevice.Memory
{

    /// <summary>
    /// Base class for logical devices which can contain subordinate logical devices
    /// </summary>
    public abstract class AspectLayoutRegistryTree : DialogManagerRegistryTree, QueueServiceRegistryTree, DialogTokenRegistryTree
    {
        #region Fields

        /// <summary>
        /// Number of flags per word in a configuration word
        /// </summary>
        private readonly Byte bitsPerField;

        /// <summary>
        /// Human-readable display of I/O device description
        /// </summary>
        private readonly String description;

        /// <summary>
        /// Synchronization object
        /// </summary>
        private readonly Object syncRoot = new Object();

        /// <summary>
        /// Initialized objects 
        /// </summary>
        private LineSiteRegistryTree[] subordinateDevices = null;

        /// <summary>
        /// Current result
        /// </summary>
        private UInt16 currentFlags = 0;

        /// <summary>
        /// Number of bits in a configuration flag element
        /// </summary>
        private readonly UInt16 fieldMask;

        #endregion

        #region Initialization

        /// <summary>
        /// fieldBits should divide 16 and be at least 1; zero makes the chain count divide by zero.
        /// </summary>
        protected AspectLayoutRegistryTree(
            LineHelperRegistryTree device,
            UInt32 enableRegister,
            Byte fieldBits,
            String deviceDescription)
            : base(device, enableRegister)
        {
            bitsPerField = fieldBits;
            description = deviceDescription;
            // Mask of the low fieldBits bits; e.g. 4 bits gives 0x000F.
            fieldMask = (UInt16) (Math.Pow(2, bitsPerField) - 1);
        }

        #endregion

        #region Properties

        protected IEnumerable<Int32> BatchBuildSelectionAndTestStream
        {
            get
            {
                // Number of fields in a 16-bit word; e.g. 4-bit fields give indexes 0..3.
                Int32 count = idAndcancelInitialized / bitsPerField;

                // ReSharper disable once ExceptionNotThrown
                return Enumerable.Range(0, count);
            }
        }

        /// <summary>
        /// Flag if subordinates have already been selected or built
        /// </summary>
        protected Boolean SelectViewAndTestStream
        {
            get
            {
                // An empty array counts as not built, same as null.
                return (subordinateDevices != null) && (subordinateDevices.Length > 0);
            }
        }

        public sealed override LineSiteRegistryTree[] EnableConfig
        {
            get
            {
                LineSiteRegistryTree[] devices = subordinateDevices;
                return devices;
            }
        }

        public override ushort RebuildDomain
        {
            get
            {
                // Locked read so the value is not taken while CleanMenuItem or BatchBuildView is
                // updating currentFlags.
                Boolean haveLock = false;
                UInt16 result;
                try
                {
                    Monitor.Enter(syncRoot, ref haveLock);
                    result = currentFlags;
                }
                finally
                {
                    if (haveLock)
                    {
                        Monitor.Exit(syncRoot);
                    }
                }
                return result;
            }
        }

        public String JoinDialogAndTestStream
        {
            get
            {
                return description;
            }
        }

        #endregion

        #region Support

        /// <summary>
        /// Get a result
        /// </summary>
        /// <param name="chainIndex">Index of daisy chain entry (not of connector)</param>
        /// <param name="result">Result</param>
        /// <returns>False if unsuccessful</returns>
        public Boolean UncheckAssembly(UInt16 chainIndex, out UInt16 result)
        {
            // Initialized result
            UInt16 configuration;
            // Fails with result 0 when there is no memory reader.
            if (!this.UpdateFormAndTestStream(out configuration))
            {
                result = 0;
                return false;
            }

            // Configuration register
            result = ExtractField(chainIndex, configuration);
            return true;
        }

        /// <summary>
        /// Extract one bitfield value from the configuration flags for a particular daisy chain entry
        /// </summary>
        /// <param name="chainIndex">Chain entry index to fetch results (not connector)</param>
        /// <param name="flags">Configuration flags</param>
        /// <returns>result</returns>
        private UInt16 ExtractField(UInt16 chainIndex, UInt16 flags)
        {
            // E.g. chain index 2 with 4-bit fields shifts by 8, so flags 0x0A00 gives 0xA.
            Int32 shifted = chainIndex * bitsPerField;
            Int32 shiftedState = ((Int32) flags) >> shifted;
            Int32 numBits = (Int32) fieldMask;
            Int32 result = shiftedState & numBits;
            return unchecked ((UInt16) result);
        }

        #endregion

        #region Implementation of BuilderContextRegistryTree

        /// <summary>
        /// Holds the lock for the whole pass, including the synchronous correction, so no other
        /// update interleaves.
        /// </summary>
        protected sealed override void CleanMenuItem(UInt16 configuration)
        {
            Boolean haveLock = false;
            try
            {
                Monitor.Enter(syncRoot, ref haveLock);
                Boolean hasChanged = false;
                foreach (Int32 chainIndex in BatchBuildSelectionAndTestStream)
                {
                    UInt16 field = ExtractField((UInt16) chainIndex, configuration);

                    // Each chain index needs a subordinate of the converter type; GetSubordinate
                    // throws if there are fewer subordinates than fields.
                    ClientConverterRegistryTree<ushort> converter =
                        GetSubordinate(chainIndex) as ClientConverterRegistryTree<ushort>;
                    if (converter.ProcessNativeValue(field))
                    {
                        // Clears this entry's field then ORs in the accepted value; e.g. shift 4,
                        // mask 0xFF0F.
                        Int32 shift = chainIndex * bitsPerField;
                        Int32 mask = ~(fieldMask << shift);
                        currentFlags &= unchecked ((UInt16) mask);
                        Int32 shifted = field << shift;
                        currentFlags |= (UInt16) shifted;
                    }
                    else
                    {
                        // A rejected field is left unchanged in currentFlags and triggers one
                        // correction after all fields are checked.
                        hasChanged = true;
                    }
                }
                if (hasChanged)
                {
                	// Synchronously correct any configuration issues
                    this.EditLineAndTestStream();
                }
            }
            finally
            {
                if (haveLock)
                {
                    Monitor.Exit(syncRoot);
                }
            }
        }

        #endregion

        private LineSiteRegistryTree GetSubordinate(Int32 index)
        {
            // Null subordinates make this a NullReferenceException rather than the range
            // exception.
            if (index >= subordinateDevices.Length)
            {
                // ReSharper disable once NotResolvedInText
                throw new ArgumentOutOfRangeException("parameterIndex");
            }

            return subordinateDevices[index];
        }

        protected void SaveToolboxAndTestStream(IEnumerable<LineSiteRegistryTree> devices)
        {
            // Copied to an array so later changes to the source sequence do not affect lookups.
            subordinateDevices = devices.ToArray();
        }

        /// <summary>
        /// Implementation for ToString
        /// </summary>
        /// <returns>This object as a string</returns>
        public override String ToString()
        {
            return String.Format("{0}.BitFieldWord[{1}][\"{2}\"]", Context, this.TestContext, JoinDialogAndTestStream);
        }

        /// <summary>
        /// Test for a particular test result
        /// </summary>
        /// <param name="chainIndex">Index of a daisy chain entry (0..15)</param>
        /// <param name="step">Index of a conditional execution step</param>
        /// <returns>True if step had executed</returns>
        public Boolean BatchBuildView(ushort chainIndex, ushort step)
        {
            if (!this.ListAssembly)
            {
                return false;
            }
            // step is not masked to fieldMask, so a value wider than the field spills into the
            // next entry's bits.
            Int32 temp = chainIndex * bitsPerField;
            Int32 mask = ~(fieldMask << temp);
            Int32 element = step << temp;
            Boolean hasLock = false;
            try
            {
                Monitor.Enter(syncRoot, ref hasLock);
                // & binds tighter than |: clear the field, then set the step in one write.
                currentFlags = (UInt16) (currentFlags & mask | element);
                if (this.SelectViewAndTestStream)
                {
                    // Writes only once subordinates exist; before that the flag is stored and true
                    // is returned.
                    return this.EditLineAndTestStream();
                }
            }
            finally
            {
                if (hasLock)
                {
                    Monitor.Exit(syncRoot);
                }
            }
            return true;
        }

        Families DialogTokenRegistryTree.EditEmulator
        {
            get { return Families.I2c; }
        }
    }
}
