/*
 * ContextTable that builds ioCount FileTable objects for a profile. Each table pairs an Io
 * numbered 1 to ioCount with componentCount Component objects numbered 1 to componentCount. Every
 * Io and Component receives the same signals and the namesList value current at the call.
 */
using System.Linq;
using System.Globalization;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;

namespace PRIRORA.IODevice
{
    public sealed class XmlFileList : ContextTable
    {
        #region params

        public const uint idInstance = 1;

        public uint namesList
        {
            get { return this.namesListValue; }
            set { this.namesListValue = value; }
        }

        public XmlFileList(ushort ioCount, Signals signals, ushort componentCount)
        {
            this.ioCount = ioCount;
            this.signals = signals;
            this.componentCount = componentCount;
        }
        #endregion

        public override FileTable[] AttachContext(IoFamilyProfile profile)
        {
            // Numbering starts at 1. With ioCount 2 and componentCount 3, the result is two
            // tables, each holding components numbered 1, 2 and 3 with the invariant text "1", "2"
            // and "3". An ioCount of 0 yields an empty array.
            return Enumerable.Range(1, this.ioCount).Select(number => new Io(profile.Slot, (ushort)number, profile.IoStyle, this.signals, this.namesList)).Select(this.IncreasePane).ToArray();
        }

        private Component[] Exit(Io io)
        {
            return Enumerable.Range(1, this.componentCount).Select(number => new Component(io, (ushort)number, number.ToString(CultureInfo.InvariantCulture), this.signals, this.namesList)).ToArray();
        }
        private FileTable IncreasePane( Io io)
        {
            return new FileTable(io, Exit(io));
        }

        /// <summary>
        /// Starts at idInstance, which is 1, until namesList is set.
        /// </summary>
        private uint namesListValue = idInstance;

        private readonly ushort ioCount;
        private readonly Signals signals;
        private readonly ushort componentCount;
    }
}
