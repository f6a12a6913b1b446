using SolteRen;
using SolteRen.ConMon;
using System;

namespace PRIRORA.WelveZo.Implementation {
    internal class AssistantResolver : IEquatable<AssistantResolver> {
        /// <summary>
        /// All fields are readonly, so the hash cannot change while an instance sits in a
        /// dictionary or set.
        /// </summary>
        private readonly uint parentName;

        private readonly DeviceId lastSyncObject;

        private readonly ChannelType nextWrapper;

        private readonly ChannelDirection containerSet;

        /// <summary>
        /// Initializes a new instance of the <see cref="AssistantResolver"/> class.
        /// </summary>
        public AssistantResolver(uint parentName, DeviceId lastSyncObject, ChannelType nextWrapper, ChannelDirection containerSet) {
            this.parentName = parentName;
            this.lastSyncObject = lastSyncObject;
            this.nextWrapper = nextWrapper;
            this.containerSet = containerSet;
        }

        /// <summary>
        /// Gets the check action.
        /// </summary>
        /// <value>
        /// The check action.
        /// </value>
        public uint CheckAction => this.parentName;

        /// <summary>
        /// Gets the detach method.
        /// </summary>
        /// <value>
        /// The detach method.
        /// </value>
        public DeviceId DetachMethod => this.lastSyncObject;

        /// <summary>
        /// Gets the rebuild outline.
        /// </summary>
        /// <value>
        /// The rebuild outline.
        /// </value>
        public ChannelType RebuildOutline => this.nextWrapper;

        /// <summary>
        /// Gets the reduce builder.
        /// </summary>
        /// <value>
        /// The reduce builder.
        /// </value>
        public ChannelDirection ReduceBuilder => this.containerSet;

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="other">The other.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public bool Equals(AssistantResolver other) {
            if (ReferenceEquals(other, null)) {
                return false;
            }

            // Same reference is equal without comparing fields.
            if (ReferenceEquals(other, this)) {
                return true;
            }

            // Must compare exactly the four fields that GetHashCode mixes, or equal keys could
            // land in different hash buckets.
            return this.parentName == other.CheckAction && (this.lastSyncObject == null ? other.DetachMethod == null : this.lastSyncObject.Equals(other.DetachMethod)) && this.nextWrapper == other.RebuildOutline && this.containerSet == other.ReduceBuilder;
        }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">Das Objekt, das mit der aktuellen Instanz verglichen werden soll.</param>
        /// <returns>
        ///   <c>true</c> if the specified <see cref="T:System.Object" /> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj) {
            // The as-cast turns any other type into null, which the typed Equals answers with
            // false.
            return this.Equals(obj as AssistantResolver);
        }

        /// <summary>
        /// Gibt als Hash-Funktion für einen bestimmten Typ einen Hashcode zurück.
        /// </summary>
        /// <returns>
        /// Ein Hashcode für die aktuelle <see cref="T:System.Object" />.
        /// </returns>
        public override int GetHashCode() {
            // Field hashes are folded with multiply-by-397 and XOR, and overflow wraps. Values
            // that match on all four fields get the same hash, which the lookup-key use needs.
            // Example: channel 1 with device hash 0, type 0 and direction 0 gives 1·397³ =
            // 62570773.
            var hashCode = (int)this.parentName;
            hashCode = (hashCode * 397) ^ (this.lastSyncObject != null ? this.lastSyncObject.GetHashCode() : 0);
            hashCode = (hashCode * 397) ^ (int)this.nextWrapper;
            hashCode = (hashCode * 397) ^ (int)this.containerSet;
            return hashCode;
        }
    }
}
