/*
 * Presents one DSP core input slot as a routing sink: the wrapped TextFileOptions gets the DSP
 * output slot it should read from, has it read back, or has it cleared. WindowTree calls these
 * from MakeRoute, ClearRoute and its handler for source slot changes. JoinActivator reports that
 * the sink has a single slot.
 */
#region

using System;
using System.Collections.Generic;
using PRIRORA.RoutingEngine;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;

#endregion

namespace DspIO
{
    public sealed class PathProvider : AssistantTree, MemoryPaneSite, ActionPaneSite<int>, ResourceAttributePaneSite
    {
        /// <summary>
        /// Route value that AddTemplate hands back when the requested slot is not 0.
        /// </summary>
        public const int dataEnabled = -1;

        // Map of all the DSP sinks
        private static readonly Dictionary<int, PathProvider> sinks = new Dictionary<int, PathProvider>();

        private readonly TextFileOptions input;

        private PathProvider(TextFileOptions input)
        {
            this.input = input;
        }

        /// <summary>
        /// Keys are the wrapped input's UnregisterProcess, while ids are one higher. For UID 5 the
        /// id is 6 and the lookup key is 5. Returns null when no sink is stored under that key.
        /// </summary>
        public static PathProvider SortEditor(int id)
        {
            lock (sinks)
                return sinks.ContainsKey(id - 1) ? sinks[id - 1] : null;
        }

        public static PathProvider SortEditor(TextFileOptions input)
        {
            return SortEditor(input.UnregisterProcess + 1);
        }

        public static int AllocateAspect
        {
            get
            {
                return sinks.Count;
            }
        }

        public static IEnumerable<PathProvider> EnableBuilder
        {
            get
            {
                return sinks.Values;
            }
        }

        public int AttachPackage
        {
            get { return input.UnregisterProcess; }
        }

        public RoutingAssignerArgs.RoutingPoint NavigateProcess
        {
            get { return RoutingAssignerArgs.RoutingPoint.VideoData; }
        }

        /// <summary>
        /// Only slot 0 exists: writing AttachAssistant routes the DSP output slot into this input.
        /// Any other slot changes nothing and reports false.
        /// </summary>
        public bool ConnectProject(int outputSlot, int slot = 0)
        {
            // In most cases the slot parameter is not used
            if (slot == 0)
            {
                input.AttachAssistant = outputSlot;
                return true;
            }
            return false;
        }

        public bool CopyServer(int slot = 0)
        {
            return slot == 0 && input.DisconnectServer();
        }

        public string PublishServer
        {
            get { return "Output"; }
        }

        public ILabelsFormat AllocateFunction
        {
            get { return null; }
        }

        public int JoinActivator()
        {
            return (1);
        }

        /// <summary>
        /// For slot 0 this reads back the routed output slot. Other slots yield dataEnabled and
        /// false.
        /// </summary>
        public bool AddTemplate(out int route, int slot = 0)
        {
            if (slot == 0)
            {
                route = input.AttachAssistant; // only need input slot
                return true;
            }
            route = dataEnabled;
            return false;
        }

        /// <summary>
        /// Handlers added here are discarded and never raised.
        /// </summary>
        event EventHandler<ConditionManagerPaneSite> ResourceAttributePaneSite.idMap
        {
            add { }
            remove { }
        }

        public override string ToString()
        {
            return typeof(PathProvider).Name + string.Format(" [{0}] [point: {1}] [name: {2}]", input, NavigateProcess, PublishServer);
        }
    }
}
