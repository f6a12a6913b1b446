namespace PRIRORA.GraphicsAssignerLib.Groups
{
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.AssignerGroups;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Extends the <see cref="FunctionGroup"/> to apply a process
    /// to the contained <see cref="AssignerFunction"/>s such that
    /// the soft key placeholder functions are replaced with those
    /// provided via <see cref="ReplaceFunction"/>.
    /// </summary>
    public class SoftKeyFunctionGroup : FunctionGroup, IReplaceFunction
    {
        /// <summary>
        /// Functions carrying this name are only placeholders; MapFunctionId swaps them for the
        /// function stored under the same index.
        /// </summary>
        private const string SoftKeyPlaceholderName = "SoftKey()";

        /// <summary>
        /// The default function to appear in place of a soft key placeholder without replacement.
        /// </summary>
        private static readonly NetworkFunctionId DefaultFunction =
            new NetworkFunctionId(CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.Index);

        /// <summary>
        /// The legends of the soft key label functions.
        /// </summary>
        private static readonly string[] LabelLegends = { "SoftKeyLabelLegend" };

        /// <summary>
        /// Maps soft key indices to their replacement functions.
        /// </summary>
        private readonly Dictionary<int, NetworkFunctionId> replacementFunctions =
            new Dictionary<int, NetworkFunctionId>();

        /// <summary>
        /// Dictionary of auto labels.
        /// </summary>
        private readonly Dictionary<int, ReadonlyStringAssignerFunction> softKeyLabels =
            new Dictionary<int, ReadonlyStringAssignerFunction>();

        /// <summary>
        /// Synchronisation object.
        /// </summary>
        private readonly object syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftKeyFunctionGroup"/> class.
        /// </summary>
        /// <param name="groupId">
        /// The identity of the new group.
        /// </param>
        public SoftKeyFunctionGroup(FunctionGroupId groupId)
            : base(groupId)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SoftKeyFunctionGroup"/> class.
        /// </summary>
        /// <param name="name">
        /// The name of the new group.
        /// </param>
        /// <param name="regularity">
        /// The regularity of the new group.
        /// </param>
        /// <param name="regular">
        /// The regular of the new group.
        /// </param>
        /// <param name="index">
        /// The index of the new group.
        /// </param>
        public SoftKeyFunctionGroup(string name, AssignerRegularity regularity, int regular, int index)
            : this(new FunctionGroupId(name, regularity, regular, index))
        {
        }

        /// <summary>
        /// Maps a soft key placeholder function to its replacement function.
        /// </summary>
        protected override NetworkFunctionId MapFunctionId(NetworkFunctionId functionIdFromGroup)
        {
            // The lock keeps the lookup consistent with ReplaceFunction and Clear running on other
            // threads.
            lock (this.syncRoot)
            {
                if (functionIdFromGroup.Name.Equals(SoftKeyPlaceholderName))
                {
                    if (this.replacementFunctions.ContainsKey(functionIdFromGroup.Index))
                    {
                        return this.replacementFunctions[functionIdFromGroup.Index];
                    }

                    // A placeholder with no replacement maps to the no-function id, so the key
                    // shows nothing.
                    return DefaultFunction;
                }
            }

            // Functions other than placeholders pass through unchanged.
            return functionIdFromGroup;
        }

        /// <summary>
        /// Adds a soft key placeholder function.
        /// </summary>
        /// <param name="index">
        /// Index of new symbol.
        /// </param>
        public void AddPlaceholderFunction(int index)
        {
            // Each placeholder's index is the key later used by ReplaceFunction for that soft key.
            this.AddFunction(SoftKeyPlaceholderName, AssignerRegularity.Pushbutton, 0, index, AssignerFunctionLocation.Index);
        }

        /// <summary>
        /// Adds a soft key label function.
        /// </summary>
        /// <param name="index">
        /// Index of new symbol label.
        /// </param>
        public void AddSoftKeyLabelFunction(int index)
        {
            ReadonlyStringAssignerFunction function;
            lock (this.syncRoot)
            {
                // A label created once per index is reused, so adding the same index again adds
                // the existing label function, not a new one.
                if (!this.softKeyLabels.TryGetValue(index, out function))
                {
                    function = new ReadonlyStringAssignerFunction(
                        this.Id.Name + "SoftKeyLabel" + index,
                        this.Id.Regularity,
                        this.Id.Regular,
                        this.Id.Index,
                        string.Empty,
                        LabelLegends);
                    this.softKeyLabels.Add(index, function);
                }
            }

            // Adding to the group happens outside the lock to avoid holding it while group code
            // runs.
            this.AddFunction(new NetworkFunctionId(function.Id, AssignerFunctionLocation.Index));
        }

        /// <summary>
        /// Replaces the function of the soft key at the given index.
        /// </summary>
        /// <param name="index">
        /// The index of the soft key.
        /// </param>
        /// <param name="newId">
        /// The id of the new function.
        /// </param>
        /// <param name="reapplyFunctions">
        /// The reapply Functions.
        /// </param>
        /// <returns>
        /// True if successful.
        /// </returns>
        public bool ReplaceFunction(int index, NetworkFunctionId newId, bool reapplyFunctions = true)
        {
            lock (this.syncRoot)
            {
                // Passing null removes the replacement, so that soft key returns to the default
                // function.
                if (newId != null)
                {
                    this.replacementFunctions[index] = newId;
                }
                else
                {
                    this.replacementFunctions.Remove(index);
                }
            }

            if (reapplyFunctions)
            {
                // Without reapplying, the new mapping only shows the next time the group's
                // functions are applied to its control groups.
                this.ApplyContainedFunctionsToAllControlGroups();
            }

            // Always returns true, even when nothing was replaced.
            return true;
        }

        /// <summary>
        /// Renames the label of the soft key at the given index.
        /// </summary>
        /// <param name="index">
        /// The index of the soft key.
        /// </param>
        /// <param name="functionLabel">
        /// The new function label.
        /// </param>
        /// <param name="reapplyFunctions">
        /// The reapply functions.
        /// </param>
        /// <returns>
        /// True if successful.
        /// </returns>
        public bool RenameFunction(int index, string functionLabel, bool reapplyFunctions = true)
        {
            ReadonlyStringAssignerFunction function;
            lock (this.syncRoot)
            {
                this.softKeyLabels.TryGetValue(index, out function);
            }

            // An index without a label function is ignored, yet the method still returns true.
            if (function != null)
            {
                function.SendValue(functionLabel);
            }

            if (reapplyFunctions)
            {
                this.ApplyContainedFunctionsToAllControlGroups();
            }

            return true;
        }

        /// <summary>
        /// Clears all replacement functions and labels.
        /// </summary>
        public void Clear()
        {
            ReadonlyStringAssignerFunction[] labels;
            lock (this.syncRoot)
            {
                this.replacementFunctions.Clear();
                // The labels are copied inside the lock so their values are sent without holding
                // it.
                labels = this.softKeyLabels.Values.ToArray();
            }

            foreach (var function in labels)
            {
                function.SendValue(string.Empty);
            }

            // Clear always reapplies, unlike ReplaceFunction and RenameFunction where it is
            // optional.
            this.ApplyContainedFunctionsToAllControlGroups();
        }
    }
}
