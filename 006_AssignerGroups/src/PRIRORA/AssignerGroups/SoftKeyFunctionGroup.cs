/*
 * Provides a function group whose placeholder slots, all named SoftKey() and told apart by index,
 * can be redirected to other functions while running. MapFunctionId resolves each placeholder
 * through the replacement table and yields the no-function id when its index has no entry; any
 * other id is returned unchanged. ReplaceFunction and Clear alter that table under
 * GroupManager.GroupContentLock and then reapply the group's functions. Read-only string
 * functions, one per index, hold the labels that RenameFunction sets and Clear blanks.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PRIRORA.AssignerGroups
{
    public class SoftKeyFunctionGroup : FunctionGroup, IReplaceFunction
    {
        #region Private Fields

        private const string placeholderFunctionName = "SoftKey()";
        private readonly Dictionary<int, FunctionId> replacementFunctions = new Dictionary<int, FunctionId>();
        private readonly Dictionary<int, ReadonlyStringAssignerFunction> labelFunctions = new Dictionary<int, ReadonlyStringAssignerFunction>();
        private readonly object syncLock = new object();

        private static readonly FunctionId noFunctionId = CommonFunctionIds.NoFunctionId;
        private static readonly string[] labelLegends = { "SoftKeyLabelLegend" };

        #endregion Private Fields

        #region Public Constructors

        public SoftKeyFunctionGroup(FunctionGroupId groupId)
            : base(groupId)
        {
        }

        public SoftKeyFunctionGroup(string name, AssignerRegularity regularity, int regular, int index)
            : this(new FunctionGroupId(name, regularity, regular, index))
        {
        }

        #endregion Public Constructors

        #region Protected Methods

        protected override FunctionId MapFunctionId(FunctionId functionIdFromGroup)
        {
            lock (this.syncLock)
            {
                // The comparison is ordinal and case-sensitive, and only the placeholder's Index
                // picks the replacement; its regularity and regular are not consulted.
                if (functionIdFromGroup.Name.Equals(placeholderFunctionName, StringComparison.Ordinal))
                {
                    if (this.replacementFunctions.ContainsKey(functionIdFromGroup.Index))
                    {
                        return this.replacementFunctions[functionIdFromGroup.Index];
                    }
                    return noFunctionId;
                }
            }

            return functionIdFromGroup;
        }

        #endregion Protected Methods

        #region Public Methods

        public void AddPlaceholderFunction(int index)
        {
            // Placeholders use PerConsole regularity and regular 0, so only their index
            // distinguishes them in MapFunctionId.
            this.AddFunction(placeholderFunctionName, AssignerRegularity.PerConsole, 0, index);
        }

        public void AddSoftKeyLabelFunction(int index)
        {
            ReadonlyStringAssignerFunction label;
            lock (this.syncLock)
            {
                // A label function is created once per index. It is named from the group name plus
                // the index, takes the group's regularity, regular and index, and starts empty.
                // Repeat calls reuse it yet add its id to the group again.
                if (!this.labelFunctions.TryGetValue(index, out label))
                {
                    label = new ReadonlyStringAssignerFunction(this.Id.Name + "SoftKeyLabel" + index, this.Id.Regularity, this.Id.Regular,
                        this.Id.Index, string.Empty, labelLegends);
                    this.labelFunctions.Add(index, label);
                }
            }

            this.AddFunction(label.Id);
        }

        public void ReplaceFunction(int index, FunctionId newId, bool reapplyFunctions = true)
        {
            lock (GroupManager.GroupContentLock)
            {
                lock (this.syncLock)
                {
                    // Passing a null id deletes the entry, so the placeholder maps back to the
                    // no-function id.
                    if (newId != null)
                    {
                        this.replacementFunctions[index] = newId;
                    }
                    else
                    {
                        this.replacementFunctions.Remove(index);
                    }
                }
                // Passing false lets callers batch replacements and reapply once. Reapplying runs
                // inside GroupContentLock, which this method and Clear both take before syncLock.
                if (reapplyFunctions) this.ApplyContainedFunctionsToAllControlGroups();
            }
        }

        public void RenameFunction(int index, string functionLabel)
        {
            ReadonlyStringAssignerFunction label;
            lock (this.syncLock)
            {
                this.labelFunctions.TryGetValue(index, out label);
            }
            // An unknown index does nothing, and the label value is sent outside the lock.
            label?.SendValue(functionLabel);
        }

        public void Clear()
        {
            ReadonlyStringAssignerFunction[] toClear;
            lock (GroupManager.GroupContentLock)
            {
                lock (this.syncLock)
                {
                    this.replacementFunctions.Clear();
                    toClear = this.labelFunctions.Values.ToArray();
                }
                this.ApplyContainedFunctionsToAllControlGroups();
            }
            // Labels are set to empty only after both locks are released, and the label functions
            // remain part of the group.
            foreach (ReadonlyStringAssignerFunction label in toClear)
            {
                label.SendValue(string.Empty);
            }
        }

        #endregion Public Methods
    }
}
