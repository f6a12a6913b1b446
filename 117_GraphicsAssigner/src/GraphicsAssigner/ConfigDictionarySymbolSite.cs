/*
 * Numeric assigner function, created with an IntValueEventArgs of -1, that fans each integer input
 * out to every EffectFunctionGroup registered through SearchDomain by calling CloseTextFile with
 * that value; non-integer inputs are ignored.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class ConfigDictionarySymbolSite : AssignerFunction
    {
        /// <summary>
        /// Being a set, registering the same group twice still yields one call per input; access is
        /// guarded by locking the set itself.
        /// </summary>
        private readonly HashSet<EffectFunctionGroup> effectGroups =
            new HashSet<EffectFunctionGroup>();


        public ConfigDictionarySymbolSite(
            string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index, DisplayAs.Numeric,
                new IntValueEventArgs(-1))
        {
        }

        internal void SearchDomain(EffectFunctionGroup group)
        {
            lock (effectGroups)
            {
                effectGroups.Add(group);
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            var intValueEventArgs = e as IntValueEventArgs;
            if (intValueEventArgs != null)
            {
                List<EffectFunctionGroup> groups;
                lock (effectGroups)
                {
                    // Copying under the lock lets CloseTextFile run without holding it and lets
                    // registration go on during the loop.
                    groups = effectGroups.ToList();
                }

                foreach (var group in groups)
                {
                    group.CloseTextFile(intValueEventArgs.IntValue);
                }
            }
        }
    }
}
