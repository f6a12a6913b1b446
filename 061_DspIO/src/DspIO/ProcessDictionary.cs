/*
 * Presents a PackageDesigner input as a routing source and forwards its changes. The input's
 * uriCache event becomes a variableMap event carrying leg 0 and the input's current
 * UncheckRegistry slot, which IconService uses to rewrite routed destinations. Instances are
 * looked up in a static dictionary keyed by the input's ClearPlugin, through the SplitActivator
 * overloads.
 */
namespace DspIO
{
    using System;
    using System.Collections.Generic;
    using PRIRORA.RoutingEngine;
    using global::PRIRORA.SolraLor;
    using global::PRIRORA.NetworkTypes;

    public sealed class ProcessDictionary : TreeNodeQueue, StreamSerializerAspectToken, MenuContextAspectToken<int>, BitmapAttributeAspectToken
    {
        private readonly PackageDesigner input;

        private ProcessDictionary(PackageDesigner input)
        {
            this.input = input;
            // From here on, each uriCache raise on the input produces a variableMap raise on this
            // object.
            this.input.uriCache += OnInputSlotChanged;
        }

        private readonly static Dictionary<int, ProcessDictionary> instances = new Dictionary<int, ProcessDictionary>();

        public static ProcessDictionary SplitActivator(int id)
        {
            // Example: id 4 looks up key 3; a missing key gives null.
            lock (instances)
                return instances.ContainsKey(id - 1) ? instances[id - 1] : null;
        }

        public static ProcessDictionary SplitActivator(PackageDesigner input)
        {
            return SplitActivator(input.ClearPlugin + 1);
        }

        public int AllocateTreeNode
        {
            get
            {
                return input.ClearPlugin;
            }
        }

        public string CleanRegistry
        {
            get
            {
                return "Input";
            }
        }

        public RoutingAssignerArgs.RoutingPoint LoadPartition
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.JoinIndicator;
            }
        }

        public ILabelsFormat JoinBookmark { get { return null; } }

        /// <summary>
        /// Leg 0 gives UncheckRegistry and true. Any other leg still fills slot, with ShowDevice,
        /// but returns false, so IconService.SortVector rejects it with VariableXHandler.
        /// </summary>
        public bool LoadDatabase(out int slot, int leg = 0)
        {
            if (leg == 0)
            {
                slot = input.UncheckRegistry;
                return true;
            }
            slot = input.ShowDevice;
            return false;
        }

        /// <summary>
        /// Reports one leg, matching the single leg that LoadDatabase reports as readable.
        /// </summary>
        public int FindSymbol()
        {
            return 1;
        }

        /// <summary>
        /// This event is never raised: added and removed handlers are dropped.
        /// </summary>
        public event EventHandler<TemplateQueueAspectToken> queryLength
        {
            add { }
            remove { }
        }

        public event EventHandler<IconSettings> variableMap;

        private void RaiseSlotChanged(IconSettings args)
        {
            var handler = variableMap;
            if (handler != null) handler(this, args);
        }

        private void OnInputSlotChanged(object sender, EventArgs args)
        {
            // The leg is always 0, the only leg for which LoadDatabase reports a readable slot.
            RaiseSlotChanged(new IconSettings(0, input.UncheckRegistry));
        }

        public override string ToString()
        {
            return GetType().Name + string.Format(" [{0}] [point: {1}] [name: {2}]", input, LoadPartition, CleanRegistry);
        }
    }
}
