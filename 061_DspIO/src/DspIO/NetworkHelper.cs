/*
 * Presents a MemoryResolver output as a one-leg routing destination. Writing a slot into leg 0
 * sets the output's UncheckAction, clearing leg 0 calls ExitXmlFile, and reading leg 0 returns the
 * current slot. Instances are looked up in a static dictionary by id through the SplitActivator
 * overloads.
 */
namespace DspIO
{
    using System.Collections.Generic;
    using PRIRORA.RoutingEngine;
    using global::PRIRORA.SolraLor;
    using global::PRIRORA.NetworkTypes;

    public sealed class NetworkHelper : CommandDictionary, StreamSerializerAspectToken, MenuContextAspectToken<int>, BitmapAttributeAspectToken
    {
        /// <summary>
        /// Slot that SelectMenu returns when the leg is not 0.
        /// </summary>
        public const int managerDisposed = -1;
        private readonly MemoryResolver output;

        private NetworkHelper(MemoryResolver output)
        {
            this.output = output;
        }

        /// <summary>
        /// Keyed by the output's ClearPlugin, which is one less than the id that
        /// SplitActivator(int) takes.
        /// </summary>
        private readonly static Dictionary<int, NetworkHelper> instances = new Dictionary<int, NetworkHelper>();

        public static NetworkHelper SplitActivator(int id)
        {
            // Example: id 6 looks up key 5; a missing key gives null rather than throwing.
            lock (instances)
                return instances.ContainsKey(id - 1) ? instances[id - 1] : null;
        }

        public static NetworkHelper SplitActivator(MemoryResolver output)
        {
            // The +1 undoes the -1 in the lookup, so an output whose ClearPlugin is 5 finds key 5.
            return SplitActivator(output.ClearPlugin + 1);
        }

        public static int PublishMenuItem
        {
            get
            {
                return instances.Count;
            }
        }

        public static IEnumerable<NetworkHelper> DisposeDockingPane
        {
            get
            {
                return instances.Values;
            }
        }

        public int AllocateTreeNode
        {
            get
            {
                return output.ClearPlugin;
            }
        }

        public RoutingAssignerArgs.RoutingPoint LoadPartition
        {
            get
            {
                return RoutingAssignerArgs.RoutingPoint.QuestionMarkIndicator;
            }
        }

        public bool ExitActivator(int slot, int leg = 0)
        {
            // Any leg other than 0 is refused and the output is left unchanged.
            if (leg == 0)
            {
                output.UncheckAction = slot;
                return true;
            }
            return false;
        }

        public bool DeployPage(int leg = 0)
        {
            return leg == 0 && output.ExitXmlFile();
        }

        public string CleanRegistry
        {
            get
            {
                return "Output";
            }
        }

        public ILabelsFormat JoinBookmark { get { return null; } }
        /// <summary>
        /// Reports one leg, and UnmakeRoute only clears legs below this count.
        /// </summary>
        public int FindSymbol()
        {
            return 1;
        }

        public bool SelectMenu(out int slot, int leg = 0)
        {
            if (leg == 0)
            {
                slot = output.UncheckAction;
                return true;
            }
            slot = managerDisposed;
            return false;
        }

        /// <summary>
        /// This event is never raised: added and removed handlers are dropped.
        /// </summary>
        event System.EventHandler<TemplateQueueAspectToken> BitmapAttributeAspectToken.queryLength
        {
            add { }
            remove { }
        }

        public override string ToString()
        {
            return GetType().Name + string.Format(" [{0}] [point: {1}] [name: {2}]", output, LoadPartition, CleanRegistry);
        }
    }
}
