/*
 * Sums the offsets of registered boolean offsetters into one achieved value and recomputes it
 * whenever any of them raises versionDisposed. The sum is applied only once every offsetter
 * reports a confirmed value. Each offsetter counts by its confirmed value, inverted for
 * PaneProvider keys.
 */
using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using System.Linq;

namespace PRIRORA.IOCard
{
    /// <summary>Represents the achieved gain offset, which is the sum of the confirmed offsets.</summary>
    sealed class DiskService : TreeNodeType
    {
        public DiskService(RegistrySet parent)
            : base(parent)
        {
        }

        public override string Name
        {
            get
            {
                return PluginContext.AchievedGainOffset.ToString();
            }
        }

        protected override void QuoteVector(SelectionStack<bool> it)
        {
            // This is called once per offsetter at registration, so each one triggers a recompute
            // through CleanServer.
            it.versionDisposed += new EventHandler(this.CleanServer);
        }

        protected override bool SaveEmulator(SelectionStack<bool> it)
        {
            return it.ConfirmedFormattedValue;
        }

        private void CleanServer(Object sender, EventArgs e)
        {
            EditTreeNode();
        }

        protected override bool ListPage(Dictionary<SelectionStack<bool>,double> associates)
        {
            // All returns true for an empty dictionary, so with no offsetters a sum of 0 is
            // applied.
            return associates.Keys.All(AddMenuItem);
        }
        private static bool AddMenuItem(SelectionStack<bool> it)
        {
            return it.ReceivedAnyConfirmedValue;
        }
    }
}
