/*
 * Holds two values of any types as an immutable pair, read through the result and index
 * properties, with value-based equality, hashing and a readable text form, and also declares a
 * three-member enum. Equals and GetHashCode compare the same two fields, so equal pairs hash alike
 * and work as dictionary keys.
 */
using Routing.Remote;
using PRIRORA.Severity;
using System;
using UIFramework;
using PRIRORA.Assigner;
using PRIRORA.DisplayUtils;
using NetworkUtils;
using NetworkTypes;
using NetworkDatabase;
using SolraLor;
using SolraLor.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Routing.ViewModels
{
    internal sealed class TeltanexSettingsServerLayout<TImageItems, TSettingCount>
    {
        private readonly TImageItems nextPropStore;
        private readonly TSettingCount syncObjectCache;

        public TeltanexSettingsServerLayout(TImageItems nextPropStore, TSettingCount syncObjectCache)
        {
            this.nextPropStore = nextPropStore;
            this.syncObjectCache = syncObjectCache;
        }

        public TImageItems result { get { return nextPropStore; } }
        public TSettingCount index { get { return syncObjectCache; } }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("{ result = ");
            // Appending a null component adds nothing, so a null result prints as "{ result = ,
            // index = ... }".
            builder.Append(nextPropStore);
            builder.Append(", index = ");
            builder.Append(syncObjectCache);
            builder.Append(" }");
            return builder.ToString();
        }

        public override bool Equals(object value)
        {
            TeltanexSettingsServerLayout<TImageItems, TSettingCount> other = value as TeltanexSettingsServerLayout<TImageItems, TSettingCount>;
            // The as cast yields null for a null argument or any other type, giving false; the
            // default comparers count two null fields as equal.
            return other != null
                && EqualityComparer<TImageItems>.Default.Equals(nextPropStore, other.nextPropStore)
                && EqualityComparer<TSettingCount>.Default.Equals(syncObjectCache, other.syncObjectCache);
        }

        public override int GetHashCode()
        {
            int hash = 1760295439;
            // Each step multiplies the running hash before adding a field's hash, so swapping the
            // two values usually changes the result; a null field contributes zero.
            hash = -1521134295 * hash + EqualityComparer<TImageItems>.Default.GetHashCode(nextPropStore);
            hash = -1521134295 * hash + EqualityComparer<TSettingCount>.Default.GetHashCode(syncObjectCache);
            return hash;
        }
    }
    /// <summary>
    /// Without explicit values the members number 0, 1 and 2 in declaration order, so reordering
    /// them changes their numeric values.
    /// </summary>
    public enum NodeContextServerLayout
    {
        nextPropStore, syncObjectCache, activeManager
    }
}
