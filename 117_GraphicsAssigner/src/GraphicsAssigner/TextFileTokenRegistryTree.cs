/*
 * A menu group that maps numbered soft keys to other network functions and gives each soft key a
 * read-only label function. Aliases set by CloseNetwork are applied in FormatDomain when an id
 * named "SoftKey()" is resolved. Labels are created by UnregisterDomain and updated by ExitIcon.
 * One lock guards both dictionaries, and calls to FindMenu, SendValue and DisconnectImage are made
 * outside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class TextFileTokenRegistryTree : MenuStream, NetworkHelperRegistryTree
    {
        private const string SoftKeyFunctionName = "SoftKey()";

        private static readonly NetworkFunctionId NoFunction = new NetworkFunctionId(CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.CalculatedOnly);
        private static readonly string[] LegendNames = new[] { "SoftKeyLabelLegend" };

        private readonly Dictionary<int,NetworkFunctionId> aliases = new Dictionary<int, NetworkFunctionId>();
        private readonly Dictionary<int,ReadonlyStringAssignerFunction> labelFunctions = new Dictionary<int, ReadonlyStringAssignerFunction>();
        private readonly object syncRoot = new object();

        public TextFileTokenRegistryTree(FunctionGroupId groupId) : base(groupId) { }
        public TextFileTokenRegistryTree(string name, AssignerRegularity regularity, int regular, int index)
            : this(new FunctionGroupId(name, regularity, regular, index)) {}

        /// <summary>
        /// A soft key index with no alias resolves to NoFunction; other ids pass through unchanged.
        /// </summary>
        protected override NetworkFunctionId FormatDomain(NetworkFunctionId id)
        {
            lock (syncRoot)
            {
                if (id.Name.Equals(SoftKeyFunctionName))
                {
                    return aliases.ContainsKey(id.Index) ? aliases[id.Index] : NoFunction;
                }
            }
            return id;
        }

        public void UncheckReference(int index) {
            // The literal equals SoftKeyFunctionName, the name FormatDomain checks.
            FindMenu("SoftKey()", AssignerRegularity.LocalOnlyBi, childUrl: index);
        }

        /// <summary>
        /// Creates the label function for an index once, with an empty initial value, and reuses it
        /// on later calls.
        /// </summary>
        public void UnregisterDomain(int index)
        {
            ReadonlyStringAssignerFunction function;
            lock(syncRoot)
            {
                if(!labelFunctions.TryGetValue(index, out function))
                {
                    function = new ReadonlyStringAssignerFunction(CloneDevice.Name + "SoftKeyLabel" + index, CloneDevice.Regularity, CloneDevice.Regular, CloneDevice.Index, String.Empty, LegendNames);
                    labelFunctions.Add(index, function);
                }
            }
            FindMenu(new NetworkFunctionId(function.Id, AssignerFunctionLocation.CalculatedOnly));
        }

        /// <summary>
        /// A null target removes the alias. The method always returns true, and refresh controls
        /// whether DisconnectImage is called.
        /// </summary>
        public bool CloseNetwork(int index, NetworkFunctionId target, bool refresh = true)
        {
            lock (syncRoot)
            {
                if (target != null) aliases[index] = target; else aliases.Remove(index);
            }

            if (refresh) DisconnectImage();
            return true;
        }
        /// <summary>
        /// A label for an index that has no label function yet, before UnregisterDomain has run for
        /// it, is dropped.
        /// </summary>
        public bool ExitIcon(int index, string label, bool refresh = true)
        {
            ReadonlyStringAssignerFunction function;
            lock (syncRoot) labelFunctions.TryGetValue(index, out function);
            if (function != null) function.SendValue(label);
            if (refresh) DisconnectImage();
            return true;
        }

        /// <summary>
        /// Clears all aliases and blanks every label while keeping the label functions; the values
        /// are snapshotted under the lock and sent after it.
        /// </summary>
        public void FreeAddin()
        {
            ReadonlyStringAssignerFunction[] functions;

            lock (syncRoot)
            {
                aliases.Clear();
                functions = labelFunctions.Values.ToArray();
            }
            foreach (var function in functions) function.SendValue(String.Empty);
            DisconnectImage();
        }
    }
}
