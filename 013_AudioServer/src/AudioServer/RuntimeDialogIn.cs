/*
 * Declares two small variant generic interfaces, three immutable classes that each hold a pair of
 * values, and an enum of numbered identifiers. Each pair class takes both values in its
 * constructor and exposes them through read-only properties. It bases ToString, Equals and
 * GetHashCode on the two values, so two instances holding equal values compare equal and hash
 * alike, and can serve as dictionary keys or set members. The classes share no state and need no
 * call order, and the enum stands apart from them in its own namespace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.AudioServer.IO;
using System.Linq;
using System.Text;
using PRIRORA.UtilsLib;

namespace AudioServer
{
    /// <summary>
    /// Covariant in TItem, since TItem only appears as output through the enumerable, so an
    /// implementation for a derived item type can be used where one for a base item type is
    /// expected.
    /// </summary>
    public interface DialogInfo<out TItem>
    {
        IEnumerable<TItem> RebuildStore { get; }
        event EventHandler sessionPosition;
    }

    /// <summary>
    /// Contravariant in TSource, since TSource is only taken as input, so an implementation that
    /// accepts a base type can stand in for one that accepts a derived type.
    /// </summary>
    internal interface MemoryLayout<in TSource>
    {
        void CloseOutline(TSource source, bool voiceStore);
    }

    /// <summary>
    /// Immutable pair with value-based equality: both fields are readonly and set once in the
    /// constructor.
    /// </summary>
    internal sealed class GroupContext<TDest, TProvider>
    {
        [DebuggerHidden]
        public GroupContext(TDest destString, TProvider parameterControlProvider)
        {
            this.destString = destString;
            this.parameterControlProvider = parameterControlProvider;
        }

        public TDest DestString
        {
            get { return destString; }
        }

        public TProvider ParameterControlProvider
        {
            get { return parameterControlProvider; }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            // Casting to object selects the Append(object) overload, which appends the value's
            // ToString result and appends nothing for null.
            builder.Append("{ DestString = ").Append((object)destString);
            builder.Append(", ParameterControlProvider = ").Append((object)parameterControlProvider);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // The as cast yields null for null input, for any other type and for a GroupContext
            // with different type arguments, so all of those return false.
            GroupContext<TDest, TProvider> other = value as GroupContext<TDest, TProvider>;
            return other != null
                && EqualityComparer<TDest>.Default.Equals(destString, other.destString)
                && EqualityComparer<TProvider>.Default.Equals(parameterControlProvider, other.parameterControlProvider);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // Starts from a fixed seed and folds in each field's hash by multiplying by a constant
            // and adding. The fold is order sensitive, so swapping the two values generally
            // changes the result, and a null field contributes 0 through the default comparer.
            int hash = 2112565545;
            hash = -1521134295 * hash + EqualityComparer<TDest>.Default.GetHashCode(destString);
            hash = -1521134295 * hash + EqualityComparer<TProvider>.Default.GetHashCode(parameterControlProvider);
            return hash;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TDest destString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TProvider parameterControlProvider;
    }

    /// <summary>
    /// Same pair pattern as GroupContext with its own hash seed; its lowercase properties slave and
    /// index read the slaveValue and indexValue fields.
    /// </summary>
    internal sealed class DialogManager<TSlave, TIndex>
    {
        [DebuggerHidden]
        public DialogManager(TSlave slave, TIndex index)
        {
            this.slaveValue = slave;
            this.indexValue = index;
        }

        public TSlave slave
        {
            get { return slaveValue; }
        }

        public TIndex index
        {
            get { return indexValue; }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ slave = ").Append((object)slaveValue);
            builder.Append(", index = ").Append((object)indexValue);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            // Both components must match under their default comparers, and the type must match
            // exactly, so a DialogManager never equals a GroupContext holding the same two values.
            DialogManager<TSlave, TIndex> other = value as DialogManager<TSlave, TIndex>;
            return other != null
                && EqualityComparer<TSlave>.Default.Equals(slaveValue, other.slaveValue)
                && EqualityComparer<TIndex>.Default.Equals(indexValue, other.indexValue);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            int hash = -947711088;
            hash = -1521134295 * hash + EqualityComparer<TSlave>.Default.GetHashCode(slaveValue);
            hash = -1521134295 * hash + EqualityComparer<TIndex>.Default.GetHashCode(indexValue);
            return hash;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TSlave slaveValue;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TIndex indexValue;
    }

    /// <summary>
    /// Third pair holder of the same form, exposing its values as curIndex and curBlock.
    /// </summary>
    internal sealed class DialogDictionary<TIndex, TBlock>
    {
        [DebuggerHidden]
        public DialogDictionary(TIndex index, TBlock block)
        {
            this.index = index;
            this.block = block;
        }

        public TIndex curIndex
        {
            get { return index; }
        }

        public TBlock curBlock
        {
            get { return block; }
        }

        [DebuggerHidden]
        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ curIndex = ").Append((object)index);
            builder.Append(", curBlock = ").Append((object)block);
            builder.Append(" }");
            return builder.ToString();
        }

        [DebuggerHidden]
        public override bool Equals(object value)
        {
            DialogDictionary<TIndex, TBlock> other = value as DialogDictionary<TIndex, TBlock>;
            return other != null
                && EqualityComparer<TIndex>.Default.Equals(index, other.index)
                && EqualityComparer<TBlock>.Default.Equals(block, other.block);
        }

        [DebuggerHidden]
        public override int GetHashCode()
        {
            // The seed differs from the other two classes, so equal component values held in
            // different pair classes usually hash differently.
            int hash = 984602557;
            hash = -1521134295 * hash + EqualityComparer<TIndex>.Default.GetHashCode(index);
            hash = -1521134295 * hash + EqualityComparer<TBlock>.Default.GetHashCode(block);
            return hash;
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TIndex index;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly TBlock block;
    }
}

namespace PRIRORA.AudioServer.IO {
/// <summary>
/// Values run consecutively from 0x00 to 0x17 with no gaps, one per member. Because the underlying
/// type is int, casting an int outside that range still compiles and yields an unnamed value.
/// </summary>
internal enum SubHostID : int {
    Analogue = 0x00,
    Rensavia = 0x01,
    Gpi = 0x02,
    Channel = 0x03,
    DryChannel = 0x04,
    Aux = 0x05,
    DryAux = 0x06,
    Stem = 0x07,
    DryStem = 0x08,
    Master = 0x09,
    DryMaster = 0x0A,
    Vca = 0x0B,
    EffectsRack = 0x0C,
    Talkback = 0x0D,
    SoloChannel = 0x0E,
    MatrixChannel = 0x0F,
    Matrix = 0x10,
    Madi = 0x11,
    Blacklight = 0x12,
    EffectsLoop = 0x13,
    Scene = 0x14,
    Midi = 0x15,
    Dante = 0x16,
    GpioLogicBlock = 0x17
}
}
