/*
 * Models a load report: DMA error counts, a sample count, a rebalance count, per-thread entries
 * and per-compute entries, where each ComputeData holds its own FuncData list. Clone walks this
 * tree and calls each element's Clone into new lists, so a copied LoadData shares no list with its
 * source. Equality requires the exact same runtime type. Hash codes fold each field into a
 * multiply-by-397 XOR chain under unchecked arithmetic. These types declare only protobuf tags,
 * with no data-contract attributes.
 */
namespace PRIRORA.NetworkTypes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using ProtoBuf;

    [ProtoContract]
    public class ComputeData : ICloneable
    {
        [ProtoMember(1)]
        public uint Compute { get; set; }

        [ProtoMember(2)]
        public string ComputeName { get; set; }

        [ProtoMember(3)]
        public uint ComputeType { get; set; }

        [ProtoMember(4)]
        public List<FuncData> Funcs { get; set; }

        public ComputeData()
        {
        }

        /// <summary>
        /// In this file it is reached only through Equals(object), which has already ruled out null
        /// and a different runtime type.
        /// </summary>
        protected bool Equals(ComputeData other)
        {
            return Equals(Funcs, other.Funcs) && Compute == other.Compute &&
                   string.Equals(ComputeName, other.ComputeName, StringComparison.Ordinal) &&
                   ComputeType == other.ComputeType;
        }

        public override bool Equals(object obj)
        {
            // Because the exact runtime types are compared, an instance of a derived class never
            // equals a ComputeData, even with matching fields.
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ComputeData) obj);
        }

        /// <summary>
        /// Deep copy: each FuncData is cloned so the copy shares no list with the source. A null
        /// Funcs is copied as null, since the default constructor leaves it unset.
        /// </summary>
        public object Clone()
        {
            var cloneComputeData = new ComputeData { Compute = Compute, ComputeName = ComputeName, ComputeType = ComputeType };

            var cloneFuncs = Funcs != null ? new List<FuncData>(Funcs.Count) : null;

            if (Funcs != null) Funcs.ForEach(item => cloneFuncs.Add((FuncData)item.Clone()));

            cloneComputeData.Funcs = cloneFuncs;

            return cloneComputeData;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Funcs != null ? Funcs.GetHashCode() : 0;
                // The unchecked cast wraps large values: a Compute of 2147483648 becomes
                // -2147483648 instead of throwing.
                hashCode = (hashCode * 397) ^ (int)Compute;
                hashCode = (hashCode * 397) ^ (ComputeName != null ? ComputeName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (int)ComputeType;
                return hashCode;
            }
        }
    }

    [ProtoContract]
    public class LoadData : ICloneable
    {
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)DmaErrors;
                hashCode = (hashCode * 397) ^ (int)TotalDmaErrors;
                // ulong.GetHashCode folds the high and low 32-bit halves together, so SampleCount
                // values above uint.MaxValue still affect the hash.
                hashCode = (hashCode * 397) ^ SampleCount.GetHashCode();
                hashCode = (hashCode * 397) ^ (int)RebalanceCount;
                hashCode = (hashCode * 397) ^ (Threads != null ? Threads.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Computes != null ? Computes.GetHashCode() : 0);
                return hashCode;
            }
        }

        [ProtoMember(1)]
        public uint DmaErrors { get; set; }

        [ProtoMember(2)]
        public uint TotalDmaErrors { get; set; }

        [ProtoMember(3)]
        public ulong SampleCount { get; set; }

        [ProtoMember(4)]
        public uint RebalanceCount { get; set; }

        [ProtoMember(5)]
        public List<ThreadData> Threads { get; set; }

        [ProtoMember(6)]
        public List<ComputeData> Computes { get; set; }

        /// <summary>
        /// Both lists start empty, and GetComputeData and Clone depend on that, since they read the
        /// lists without null checks.
        /// </summary>
        public LoadData()
        {
            Threads = new List<ThreadData>();
            Computes = new List<ComputeData>();
        }

        public ComputeData GetComputeData(string name)
        {
            // Matches the name by ordinal, case-sensitive comparison. With duplicate names, the
            // first entry in list order wins; if nothing matches, it returns null.
            return Computes.FirstOrDefault(c => string.Equals(c.ComputeName, name, StringComparison.Ordinal));
        }

        /// <summary>
        /// Reached from Equals(object) after the null and runtime-type checks.
        /// </summary>
        protected bool Equals(LoadData other)
        {
            return DmaErrors == other.DmaErrors && TotalDmaErrors == other.TotalDmaErrors &&
                   SampleCount == other.SampleCount && RebalanceCount == other.RebalanceCount &&
                   Equals(Threads, other.Threads) && Equals(Computes, other.Computes);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((LoadData) obj);
        }

        /// <summary>
        /// Copies the scalars directly, then clones each ThreadData and ComputeData through its own
        /// Clone into new lists presized to the source counts, so the copy owns separate lists.
        /// </summary>
        public object Clone()
        {
            var cloneLoadData = new LoadData { DmaErrors = DmaErrors, TotalDmaErrors = TotalDmaErrors, SampleCount = SampleCount, RebalanceCount = RebalanceCount };

            var cloneThreads = new List<ThreadData>(Threads.Count);
            var cloneComputes = new List<ComputeData>(Computes.Count);

            Threads.ForEach(item => cloneThreads.Add((ThreadData)item.Clone()));
            Computes.ForEach(item => cloneComputes.Add((ComputeData)item.Clone()));

            cloneLoadData.Threads = cloneThreads;
            cloneLoadData.Computes = cloneComputes;

            return cloneLoadData;
        }
    }
}
