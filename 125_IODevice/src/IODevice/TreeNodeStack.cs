/*
 * Implements a parameter addressed by a fixed index on a DriveEventArgs host. ReplaceStub reads
 * the native ushort through RegisterNode, the name is fixed at construction, and disposal clears
 * the drive reference.
 */
using System;
using PRIRORA.SolraLor;

namespace PRIRORA.IODevice
{
    public abstract class TreeNodeStack<TValue> : OptionsSite<TValue>
    {
        readonly string parameterName;
        readonly ushort parameterIndex;
        DriveEventArgs drive;

        /// <summary>
        /// The same object serves as the base host and as the drive used for index reads, so it
        /// must derive from EmulatorQueue.
        /// </summary>
        protected TreeNodeStack(DriveEventArgs host, ushort index, string name) : base(host)
        {
            BitField = host;
            parameterIndex = index;
            parameterName = name;
        }

        protected DriveEventArgs BitField
        {
            get { return drive; }
            private set { drive = value; }
        }

        /// <summary>
        /// Always returns the constructor's name; the inherited setter stores into the base field,
        /// which this getter never reads.
        /// </summary>
        public override string Name
        {
            get { return parameterName; }
        }

        protected ushort DisableImage
        {
            get { return parameterIndex; }
        }

        /// <summary>
        /// After disposal BitField is null, so this returns false with a value of 0.
        /// </summary>
        public override bool ReplaceStub(out ushort nativeValue)
        {
            nativeValue = 0;
            var driveId = BitField;
            return driveId != null && driveId.RegisterNode(parameterIndex, out nativeValue);
        }

        public override string ToString()
        {
            return String.Format("{0}.Parameter[{1}][\"{2}\"][{3}]", Host, parameterIndex, Name, FormattedValue);
        }
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    BitField = null;
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
    }
}
