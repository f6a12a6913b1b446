/*
 * Builds a lazily expanded tree node over a set of function group ids. The constructor summarises
 * the ids and picks the first field on which they differ, checking name, regularity, regular and
 * index in that order. ParseChildren later splits the ids on that field into single-id
 * QueueContext leaves or nested StoreLoader nodes. ConnectCondition and UnregisterPartition report
 * the most common value among the children and are cached after the first read. NavigatePane flags
 * DeployComponent when children disagree on either value and then walks down the tree. Each flag
 * change raises childFilter, which the parent handles by recomputing its DeleteReference, so flags
 * ripple upward.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups
{
    internal class StoreLoader : LineContext, SelectionStack, FileStack
    {
        /// <summary>
        /// Cache for ConnectCondition. Once the flag is set, the stored value is returned without
        /// looking at the children again, so later changes to the children are not reflected.
        /// </summary>
        private bool connectConditionComputed;
        private int connectConditionValue;
        /// <summary>
        /// Cache for UnregisterPartition, kept the same way as the ConnectCondition pair above.
        /// </summary>
        private bool unregisterPartitionComputed;
        private int unregisterPartitionValue;
        /// <summary>
        /// Backing fields for the two flags. Their setters raise childFilter only when the value
        /// actually changes.
        /// </summary>
        private bool deployComponent;
        private bool deleteReference;

        /// <summary>
        /// The id goes to the base first, and Initialise then fills Name, the value sets and
        /// Partition before any other member can read them.
        /// </summary>
        public StoreLoader(int id, IEnumerable<FunctionGroupId> functionGroupIds)
            : base(id)
        {
            Initialise(functionGroupIds);
        }
        public List<FunctionGroupId> FunctionGroupIds { get; private set; }
        public string Name { get; private set; }
        public HashSet<AssignerRegularity> Regularities { get; private set; }
        public HashSet<int> Regulars { get; private set; }
        public HashSet<int> Indices { get; private set; }
        public int ConnectCondition
        {
            get
            {
                return ComputeConnectCondition();
            }
        }
        /// <summary>
        /// Returns the most frequent ConnectCondition among the FileStack children. For example,
        /// children reporting 3, 5, 5 give 5. Reading a child's value may in turn parse that
        /// child's own children.
        /// </summary>
        private int ComputeConnectCondition()
        {
            if (connectConditionComputed == false)
            {
                ParseChildren();
                List<FileStack> children = Children.OfType<FileStack>().ToList();
                if (children.Count > 0)
                {
                    // GroupBy keeps groups in first-seen order and OrderByDescending is stable, so
                    // on a tie the value met first wins: children reporting 3, 5 give 3.
                    var childrenLR = children.
                                        Select(child => child.ConnectCondition).
                                        GroupBy(value => value).
                                        OrderByDescending(group => group.Count());
                    connectConditionValue = childrenLR.First().Key;
                }
                else
                {
                    // Also reached when Partition is None, because ParseChildren then adds no
                    // children.
                    connectConditionValue = 0;
                }
                connectConditionComputed = true;
            }
            return connectConditionValue;
        }
        public int UnregisterPartition
        {
            get
            {
                return ComputeUnregisterPartition();
            }
        }
        /// <summary>
        /// Same majority vote as ComputeConnectCondition, applied to UnregisterPartition and cached
        /// in its own pair of fields.
        /// </summary>
        private int ComputeUnregisterPartition()
        {
            if (unregisterPartitionComputed == false)
            {
                ParseChildren();
                List<FileStack> children = Children.OfType<FileStack>().ToList();
                if (children.Count > 0)
                {
                    var childrenSCLS = children.
                                        Select(child => child.UnregisterPartition).
                                        GroupBy(value => value).
                                        OrderByDescending(group => group.Count());
                    unregisterPartitionValue = childrenSCLS.First().Key;
                }
                else
                {
                    unregisterPartitionValue = 0;
                }
                unregisterPartitionComputed = true;
            }
            return unregisterPartitionValue;
        }
        // custom events
        public event EventHandler childFilter;
        /// <summary>
        /// Public setter. A real change raises childFilter so the parent can update its
        /// DeleteReference.
        /// </summary>
        public bool DeployComponent
        {
            get
            {
                return deployComponent;
            }
            set
            {
                if (value != deployComponent)
                {
                    deployComponent = value;
                    RaiseChanged();
                }
            }
        }
        /// <summary>
        /// Set only from OnChildChanged. It records whether any child below this node is flagged,
        /// and like DeployComponent it notifies the parent on change.
        /// </summary>
        public bool DeleteReference
        {
            get
            {
                return deleteReference;
            }
            private set
            {
                if (value != deleteReference)
                {
                    deleteReference = value;
                    RaiseChanged();
                }
            }
        }
        /// <summary>
        /// True when this node disagrees itself or any descendant does, because DeleteReference is
        /// driven by the children's DetachGroup results.
        /// </summary>
        public bool DetachGroup()
        {
            return DeployComponent || DeleteReference;
        }
        /// <summary>
        /// Recomputes DeployComponent from the current children and then repeats the check down the
        /// tree. Parents set their own flag before their children are visited.
        /// </summary>
        public void NavigatePane()
        {
            // Clearing first drops a stale flag. When the flag ends up true again, two change
            // events fire, first false and then true.
            DeployComponent = false;
            ParseChildren();
            List<FileStack> children = Children.OfType<FileStack>().ToList();
            // With zero or one child there is nothing to disagree with, so the flag stays false.
            if (children.Count > 1)
            {
                int testConnectCondition = children[0].ConnectCondition;
                DeployComponent |= children.Any(child => child.ConnectCondition != testConnectCondition);

                int testUnregisterPartition = children[0].UnregisterPartition;
                DeployComponent |= children.Any(child => child.UnregisterPartition != testUnregisterPartition);
            }
            // Recursion into every SelectionStack child, including nested StoreLoader nodes, lets
            // each level set its own flag. Those changes then reach this node through
            // OnChildChanged.
            foreach (SelectionStack childLib in Children.OfType<SelectionStack>())
            {
                childLib.NavigatePane();
            }
        }
        /// <summary>
        /// Makes sure the children exist before the base builds the child data from them.
        /// </summary>
        public override GtNodeChildData RemoveAspect()
        {
            ParseChildren();
            return base.RemoveAspect();
        }
        /// <summary>
        /// With an empty id list, Initialise leaves Regularities, Regulars and Indices null, and
        /// those nulls are passed on here.
        /// </summary>
        public override GroupTreeNodeData ChangeDomain()
        {
            return new GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }
        /// <summary>
        /// Each field is summarised as a single value or as the set of all its values. Partition
        /// takes the first field found to differ. For example, ids (A, r1, 0, 0) and (A, r2, 1, 0)
        /// give Name A, Regularities {r1, r2}, Regulars {0, 1} and Partition ByRegularity. The
        /// later difference in Regular widens its set but does not change the partition.
        /// </summary>
        private void Initialise(IEnumerable<FunctionGroupId> functionGroupIds)
        {
            FunctionGroupIds = functionGroupIds.ToList();
            Partition = PartitionMode.None;
            if (FunctionGroupIds.Count != 0)
            {
                FunctionGroupId testFuncGroupId = FunctionGroupIds.First();
                if (FunctionGroupIds.All(id => id.Name == testFuncGroupId.Name))
                {
                    Name = testFuncGroupId.Name;
                }
                else
                {
                    // A placeholder label. Splitting by name takes precedence over every other
                    // field.
                    Name = "*multiple*";
                    Partition = PartitionMode.ByName;
                }
                if (FunctionGroupIds.All(id => id.Regularity == testFuncGroupId.Regularity))
                {
                    Regularities = new HashSet<AssignerRegularity>() { testFuncGroupId.Regularity };
                }
                else
                {
                    Regularities = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(id => id.Regularity));
                    if (Partition == PartitionMode.None)
                    {
                        Partition = PartitionMode.ByRegularity;
                    }
                }
                if (FunctionGroupIds.All(id => id.Regular == testFuncGroupId.Regular))
                {
                    Regulars = new HashSet<int>() { testFuncGroupId.Regular };
                }
                else
                {
                    Regulars = new HashSet<int>(FunctionGroupIds.Select(id => id.Regular));
                    if (Partition == PartitionMode.None)
                    {
                        Partition = PartitionMode.ByRegular;
                    }
                }
                if (FunctionGroupIds.All(id => id.Index == testFuncGroupId.Index))
                {
                    Indices = new HashSet<int>() { testFuncGroupId.Index };
                }
                else
                {
                    Indices = new HashSet<int>(FunctionGroupIds.Select(id => id.Index));
                    if (Partition == PartitionMode.None)
                    {
                        Partition = PartitionMode.ByIndex;
                    }
                }
            }
            else
            {
                // An empty list keeps Partition None, so this node never gets children.
                Name = "*none*";
            }
        }
        /// <summary>
        /// Builds the children once, split on the field chosen by Initialise. Mode None adds
        /// nothing.
        /// </summary>
        private void ParseChildren()
        {
            if (HaveParsedChildren == false)
            {
                switch (Partition)
                {
                    case PartitionMode.ByName:
                        {
                            Children.Clear();
                            // Duplicates are removed and the keys sorted, so children appear in a
                            // stable order with one child per distinct name.
                            List<string> names = new HashSet<string>(FunctionGroupIds.Select(id => id.Name)).ToList();
                            names.Sort();
                            foreach (List<FunctionGroupId> partition in names.Select(GetByName))
                            {
                                // A group holding one id becomes a leaf; a larger group becomes a
                                // nested node.
                                if (partition.Count == 1)
                                {
                                    QueueContext childLib = new QueueContext(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), partition[0], string.Empty);
                                    // The subscription lets flag changes in the child update this
                                    // node's DeleteReference.
                                    childLib.childFilter += OnChildChanged;
                                    Children.Add(childLib);
                                }
                                else
                                {
                                    // The nested node runs Initialise on the subset. Since every
                                    // id in it shares this name, it partitions on a later field,
                                    // so nesting never repeats a field.
                                    StoreLoader childLib = new StoreLoader(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), partition);
                                    childLib.childFilter += OnChildChanged;
                                    Children.Add(childLib);
                                }
                            }
                        }
                        break;
                    case PartitionMode.ByRegularity:
                        {
                            Children.Clear();
                            // Same pattern as ByName, keyed on regularity. All ids here share a
                            // name, because ByName was not chosen.
                            List<AssignerRegularity> scopes = new HashSet<AssignerRegularity>(FunctionGroupIds.Select(id => id.Regularity)).ToList();
                            scopes.Sort();
                            foreach (List<FunctionGroupId> partition in scopes.Select(GetByRegularity))
                            {
                                if (partition.Count == 1)
                                {
                                    QueueContext childLib = new QueueContext(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), partition[0], string.Empty);
                                    childLib.childFilter += OnChildChanged;
                                    Children.Add(childLib);
                                }
                                else
                                {
                                    StoreLoader childLib = new StoreLoader(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), partition);
                                    childLib.childFilter += OnChildChanged;
                                    Children.Add(childLib);
                                }
                            }
                        }
                        break;
                    case PartitionMode.ByRegular:
                        {
                            Children.Clear();
                            // Same pattern keyed on the regular value. Name and regularity already
                            // agree across all ids here.
                            List<int> LRs = new HashSet<int>(FunctionGroupIds.Select(id => id.Regular)).ToList();
                            LRs.Sort();
                            foreach (List<FunctionGroupId> partition in LRs.Select(GetByRegular))
                            {
                                if (partition.Count == 1)
                                {
                                    QueueContext childLib = new QueueContext(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), partition[0], string.Empty);
                                    childLib.childFilter += OnChildChanged;
                                    Children.Add(childLib);
                                }
                                else
                                {
                                    StoreLoader childLib = new StoreLoader(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), partition);
                                    childLib.childFilter += OnChildChanged;
                                    Children.Add(childLib);
                                }
                            }
                        }
                        break;
                    case PartitionMode.ByIndex:
                        {
                            Children.Clear();
                            // Keys sort the leaves by index. SortedList.Add throws
                            // ArgumentException on a repeated key, so indices must be distinct
                            // within this group.
                            SortedList<int, FunctionGroupId> funcGroupIds = new SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
                            foreach (FunctionGroupId funcGroupId in FunctionGroupIds)
                            {
                                funcGroupIds.Add(funcGroupId.Index, funcGroupId);
                            }
                            // Every id becomes its own leaf, because index is the last field that
                            // can be split on.
                            foreach (KeyValuePair<int, FunctionGroupId> funcGroupId in funcGroupIds)
                            {
                                QueueContext childLib = new QueueContext(Singleton<FormDesigner>.Instance.CloseImageAndClonePane(), funcGroupId.Value, string.Empty);
                                childLib.childFilter += OnChildChanged;
                                Children.Add(childLib);
                            }
                        }
                        break;
                }
            }
        }
        /// <summary>
        /// Recomputes DeleteReference from all SelectionStack children whenever any one of them
        /// reports a change.
        /// </summary>
        private void OnChildChanged(object sender, EventArgs eventArgs)
        {
            DeleteReference = Children.OfType<SelectionStack>().Any(child => child.DetachGroup());
        }
        /// <summary>
        /// The event carries this node as the sender and null arguments. The null-conditional call
        /// skips it when nothing is subscribed.
        /// </summary>
        private void RaiseChanged()
        {
            childFilter?.Invoke(this, null);
        }
        /// <summary>
        /// The members after None follow the priority order that Initialise uses to choose a mode.
        /// </summary>
        enum PartitionMode
        {
            None,
            ByName,
            ByRegularity,
            ByRegular,
            ByIndex
        }
        private PartitionMode Partition { get; set; }
        /// <summary>
        /// The three lookups return the ids that share the given key, in their original order, and
        /// feed the partitioning in ParseChildren.
        /// </summary>
        private List<FunctionGroupId> GetByName(string name)
        {
            return FunctionGroupIds.Where(item => item.Name == name).ToList();
        }
        private List<FunctionGroupId> GetByRegularity(AssignerRegularity regularity)
        {
            return FunctionGroupIds.Where(item => item.Regularity == regularity).ToList();
        }
        private List<FunctionGroupId> GetByRegular(int regular)
        {
            return FunctionGroupIds.Where(item => item.Regular == regular).ToList();
        }
    }
}
