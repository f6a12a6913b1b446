using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerGroups;

namespace AssignerGroups.Debugger
{
    //A VectorCollection contains FunctionGroupIds, and could thereby be said to represent
    //a function group called "Name". It could possible also have several versions of this group
    //in the network, and these versions might contain different functions. The
    //VectorCollection tries to accommodate for all these situations, in
    //an elegant manner.
    internal class VectorCollection : ConnectionContext, MethodToken, ConditionEditor
    {
        //The list of FunctionGroupIds in this collection
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.FunctionGroupId> functionGroupIds;

        //The string name of this collection
        private string name;

        //The HashSet containing all versions of this group in the network (might contains more than one)
        private System.Collections.Generic.HashSet<PRIRORA.NetworkTypes.AssignerRegularity> regularities;

        //The HashSet containing all versions of the function part of the FunctionGroup
        private System.Collections.Generic.HashSet<int> regulars;

        //The HashSet containing all versions of the index part of the FunctionGroup
        private System.Collections.Generic.HashSet<int> indices;

        //Whether the lazy value for ReduceDisk has been computed
        private bool collectionCountComputed;

        //The lazy value for ReduceDisk
        private int collectionCount;

        //Whether the lazy value for SplitQueue has been computed
        private bool splitCountComputed;

        //The lazy value for SplitQueue
        private int splitCount;

        //The backing field for GenerateControl
        private bool childrenNeedUpdate;

        //The backing field for ExitServer
        private bool collectionsAreInvalid;

        //The enumeration representing on what level in the group tree
        //the group names differ
        private GroupSplitLevel splitLevel;

        public VectorCollection(int id, System.Collections.Generic.IEnumerable<PRIRORA.NetworkTypes.FunctionGroupId> groupIds) : base(id)
        {
            Initialize(groupIds);
        }

        //The list of FunctionGroupIds inside this collection
        public System.Collections.Generic.List<PRIRORA.NetworkTypes.FunctionGroupId> FunctionGroupIds
        {
            get
            {
                return functionGroupIds;
            }
            private set
            {
                functionGroupIds = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            private set
            {
                name = value;
            }
        }

        //Get the HashSet containing all versions of this group in the network (might contains more than one)
        public System.Collections.Generic.HashSet<PRIRORA.NetworkTypes.AssignerRegularity> Regularities
        {
            get
            {
                return regularities;
            }
            private set
            {
                regularities = value;
            }
        }

        public System.Collections.Generic.HashSet<int> Regulars
        {
            get
            {
                return regulars;
            }
            private set
            {
                regulars = value;
            }
        }

        public System.Collections.Generic.HashSet<int> Indices
        {
            get
            {
                return indices;
            }
            private set
            {
                indices = value;
            }
        }

        //Get the number of collections in this collection, down to the first level where the Regularitys
        //differ
        public int ReduceDisk
        {
            get
            {
                return ComputeCollectionCount();
            }
        }

        //New in 4.5.4: Get the count of the number of collections inside this collection. Private helper method,
        //getter around it has side effect.
        private int ComputeCollectionCount()
        {
            // Both lazy counts are cached once and never reset, while BuildChildren also returns
            // early after the first build, so the counts stay fixed to the ids given in the
            // constructor.
            if (!collectionCountComputed)
            {
                //Build child collections
                BuildChildren();

                //Create list with sub-collections
                System.Collections.Generic.List<ConditionEditor> editors = Children.OfType<ConditionEditor>().ToList();
                // A collection with no ConditionEditor children, such as one split only by index
                // into MenuTable items, counts as 0.
                if (editors.Count > 0)
                {
                    //Get number of collections contained in the one above
                    var countGroups = (from count in (from editor in editors
                                                      select editor.ReduceDisk)
                                       group count by count into countGroup
                                       select countGroup).OrderByDescending(grouping => grouping.Count());
                    // The count shared by the most children wins. Child counts 2, 2 and 3 give 2;
                    // on a tie the group that occurs first in child order is taken, because
                    // OrderByDescending keeps equal groups in their original order.
                    collectionCount = countGroups.First().Key;
                }
                else
                {
                    //No sub-collections
                    collectionCount = 0;
                }

                collectionCountComputed = true;
            }

            return collectionCount;
        }

        //Get the number of groups at each level in the group tree
        public int SplitQueue
        {
            get
            {
                return ComputeSplitCount();
            }
        }

        private int ComputeSplitCount()
        {
            if (!splitCountComputed)
            {
                //Build child collections
                BuildChildren();

                //Create list with sub-collections
                System.Collections.Generic.List<ConditionEditor> editors = Children.OfType<ConditionEditor>().ToList();
                if (editors.Count > 0)
                {
                    //Get number of collections contained in the one above
                    var countGroups = (from count in (from editor in editors
                                                      select editor.SplitQueue)
                                       group count by count into countGroup
                                       select countGroup).OrderByDescending(grouping => grouping.Count());
                    // Same vote as for ReduceDisk: the most frequent child SplitQueue value wins,
                    // and ties fall to the earliest child.
                    splitCount = countGroups.First().Key;
                }
                else
                {
                    //No sub-collections
                    splitCount = 0;
                }

                splitCountComputed = true;
            }

            return splitCount;
        }

        //Event raised when some internal detail of this collection changes
        public event EventHandler addressInitialized;

        //Do the children of this collection need visual updating?
        public bool GenerateControl
        {
            get
            {
                return childrenNeedUpdate;
            }
            set
            {
                // The event is raised only on a real change, so repeated assignments of the same
                // value do not cascade up the parent chain.
                if (value != childrenNeedUpdate)
                {
                    childrenNeedUpdate = value;
                    OnAddressInitialized();
                }
            }
        }

        //Get if there are any invalid FunctionGroupIds in this VectorCollection
        public bool ExitServer
        {
            get
            {
                return collectionsAreInvalid;
            }
            private set
            {
                // As with GenerateControl, setting an unchanged value raises no event, which keeps
                // OnChildAddressInitialized from recomputing in every ancestor.
                if (value != collectionsAreInvalid)
                {
                    collectionsAreInvalid = value;
                    OnAddressInitialized();
                }
            }
        }

        /// <summary>
        /// A node reports a problem when either it or some descendant (through ExitServer) has a
        /// mismatch, and the parent ORs this over its children.
        /// </summary>
        public bool BuildTextFile()
        {
            return childrenNeedUpdate || collectionsAreInvalid;
        }

        //Called when some child which contains some other changes has been updated.
        //Incorporates functions to let the user know whether some change to the contained FunctionGroupId has some
        //"feature" that is not supported by TLC.
        public void FormatSolution()
        {
            // The flag is cleared first, so it ends true only if this pass finds a mismatch; the
            // compound ORs below never clear it again.
            GenerateControl = false;

            BuildChildren();

            System.Collections.Generic.List<ConditionEditor> editors = Children.OfType<ConditionEditor>().ToList();
            // A mismatch needs at least two sub-collections; one or none can never disagree with
            // itself.
            if (editors.Count > 1)
            {
                {
                    int firstCollectionCount = editors[0].ReduceDisk;
                    // Sub-collections whose nested collection counts differ are laid out
                    // differently, so this collection is flagged.
                    GenerateControl |= editors.Any(editor => editor.ReduceDisk != firstCollectionCount);
                }

                {
                    int firstSplitCount = editors[0].SplitQueue;
                    GenerateControl |= editors.Any(editor => editor.SplitQueue != firstSplitCount);
                }
            }

            //We need to update ourselves recursively to make sure all children are aware of the
            //state change
            foreach (MethodToken token in Children.OfType<MethodToken>())
            {
                token.FormatSolution();
            }
        }

        public override PRIRORA.AssignerGroups.GtNodeChildData BuildFile()
        {
            // Children must exist before the base class builds the child data, or it would see an
            // empty Children list.
            BuildChildren();
            return base.BuildFile();
        }

        public override PRIRORA.AssignerGroups.GroupTreeNodeData UnregisterSelection()
        {
            return new PRIRORA.AssignerGroups.GtFuncGroupsSimpleNodeData(Guid, Name, Regularities, Regulars, Indices);
        }

        private void Initialize(System.Collections.Generic.IEnumerable<PRIRORA.NetworkTypes.FunctionGroupId> groupIds)
        {
            // The ids are copied into a list once, so later changes to the source sequence do not
            // affect this collection.
            FunctionGroupIds = groupIds.ToList();

            SplitLevel = GroupSplitLevel.None;

            // With no ids, Regularities, Regulars and Indices stay unset and SplitLevel stays
            // None, so BuildChildren adds nothing.
            if (FunctionGroupIds.Count == 0)
            {
                //Just to be sure
                Name = "*none*";
            }
            else
            {
                //Check Name
                PRIRORA.NetworkTypes.FunctionGroupId first = FunctionGroupIds.First();

                if (FunctionGroupIds.All(groupId => groupId.Name == first.Name))
                {
                    Name = first.Name;
                }
                else
                {
                    Name = "*multiple*";

                    // SplitLevel records only the first (outermost) level at which ids differ, in
                    // the order name, regularity, regular, index; each later check sets it only
                    // while it is still None.
                    SplitLevel = GroupSplitLevel.Name;
                }

                // The sets are still filled for every level, even below the split level, so the
                // node data can show all values present. For example, ids with regulars 1 and 2
                // give Regulars {1, 2}.
                if (FunctionGroupIds.All(groupId => groupId.Regularity == first.Regularity))
                {
                    Regularities = new System.Collections.Generic.HashSet<PRIRORA.NetworkTypes.AssignerRegularity>() { first.Regularity };
                }
                else
                {
                    Regularities = new System.Collections.Generic.HashSet<PRIRORA.NetworkTypes.AssignerRegularity>(FunctionGroupIds.Select(groupId => groupId.Regularity));

                    if (SplitLevel == GroupSplitLevel.None)
                    {
                        SplitLevel = GroupSplitLevel.Regularity;
                    }
                }

                //Check the Regular part
                if (FunctionGroupIds.All(groupId => groupId.Regular == first.Regular))
                {
                    Regulars = new System.Collections.Generic.HashSet<int>() { first.Regular };
                }
                else
                {
                    Regulars = new System.Collections.Generic.HashSet<int>(FunctionGroupIds.Select(groupId => groupId.Regular));

                    if (SplitLevel == GroupSplitLevel.None)
                    {
                        SplitLevel = GroupSplitLevel.Regular;
                    }
                }

                //Check the Index part
                if (FunctionGroupIds.All(groupId => groupId.Index == first.Index))
                {
                    Indices = new System.Collections.Generic.HashSet<int>() { first.Index };
                }
                else
                {
                    Indices = new System.Collections.Generic.HashSet<int>(FunctionGroupIds.Select(groupId => groupId.Index));

                    if (SplitLevel == GroupSplitLevel.None)
                        SplitLevel = GroupSplitLevel.Index;
                }
            }
        }

        //Build children of this group
        private void BuildChildren()
        {
            // Children are built only once per node; later calls reuse them, even after the state
            // used to build them changes.
            if (HaveParsedChildren)
                return;

            switch (SplitLevel)
            {
                // Each split level groups the ids by the differing field and sorts the groups. A
                // single id becomes a leaf MenuTable; several ids become a nested
                // VectorCollection, which splits again at its own first differing level.
                case GroupSplitLevel.Name:
                    {
                        // Clearing first means a rebuild never adds a second copy of the children.
                        Children.Clear();

                        //First split by names
                        System.Collections.Generic.List<string> names = new HashSet<string>(FunctionGroupIds.Select(groupId => groupId.Name)).ToList();

                        names.Sort();

                        foreach (System.Collections.Generic.List<FunctionGroupId> ids in (from groupName in names
                                                                                          select GetIdsWithName(groupName)))
                        {
                            if (ids.Count == 1)
                            {
                                MenuTable item = new MenuTable(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), ids[0], string.Empty);
                                // Subscribing to each child is what lets a mismatch deep in the
                                // tree show up in ExitServer on every ancestor.
                                item.addressInitialized += OnChildAddressInitialized;
                                Children.Add(item);
                            }
                            else
                            {
                                VectorCollection collection = new VectorCollection(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), ids);
                                collection.addressInitialized += OnChildAddressInitialized;
                                Children.Add(collection);
                            }
                        }
                    }
                    break;
                case GroupSplitLevel.Regularity:
                    {
                        Children.Clear();

                        //Build collections with common Regularity
                        System.Collections.Generic.List<AssignerRegularity> regularityList = new System.Collections.Generic.HashSet<PRIRORA.NetworkTypes.AssignerRegularity>(FunctionGroupIds.Select(groupId => groupId.Regularity)).ToList();

                        regularityList.Sort();

                        foreach (System.Collections.Generic.List<FunctionGroupId> ids in (from regularity in regularityList
                                                                                          select GetIdsWithRegularity(regularity)))
                        {
                            if (ids.Count == 1)
                            {
                                MenuTable item = new MenuTable(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), ids[0], string.Empty);
                                item.addressInitialized += OnChildAddressInitialized;
                                Children.Add(item);
                            }
                            else
                            {
                                VectorCollection collection = new VectorCollection(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), ids);
                                collection.addressInitialized += OnChildAddressInitialized;
                                Children.Add(collection);
                            }
                        }

                    }
                    break;
                case GroupSplitLevel.Regular:
                    {
                        Children.Clear();

                        //Build collections with common Regular parts
                        System.Collections.Generic.List<int> regularList = new HashSet<int>(FunctionGroupIds.Select(groupId => groupId.Regular)).ToList();

                        regularList.Sort();

                        foreach (System.Collections.Generic.List<FunctionGroupId> ids in (from regular in regularList
                                                                                          select GetIdsWithRegular(regular)))
                        {
                            if (ids.Count == 1)
                            {
                                MenuTable item = new MenuTable(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), ids[0], string.Empty);
                                item.addressInitialized += OnChildAddressInitialized;
                                Children.Add(item);
                            }
                            else
                            {
                                VectorCollection collection = new VectorCollection(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), ids);
                                collection.addressInitialized += OnChildAddressInitialized;
                                Children.Add(collection);
                            }
                        }

                    }
                    break;
                // At the index level every id is a separate leaf, ordered by index.
                case GroupSplitLevel.Index:
                    {
                        Children.Clear();

                        System.Collections.Generic.SortedList<int, FunctionGroupId> sortedIds = new System.Collections.Generic.SortedList<int, FunctionGroupId>(FunctionGroupIds.Count);
                        foreach (FunctionGroupId functionGroupId in FunctionGroupIds)
                        {
                            // SortedList.Add throws ArgumentException when two ids in this
                            // collection share an index.
                            sortedIds.Add(functionGroupId.Index, functionGroupId);
                        }

                        foreach (System.Collections.Generic.KeyValuePair<int, FunctionGroupId> entry in sortedIds)
                        {
                            MenuTable item = new MenuTable(PRIRORA.UtilsLib.Singleton<PRIRORA.AssignerGroups.GroupDebugger>.Instance.SelectConfig(), entry.Value, string.Empty);
                            item.addressInitialized += OnChildAddressInitialized;

                            Children.Add(item);
                        }
                    }
                    break;
            }
        }

        //Incorporates functions to let the user know whether some change to the contained FunctionGroupId has some
        //"feature" that is not supported by TLC.
        private void OnChildAddressInitialized(object sender, System.EventArgs args)
        {
            // This recomputes from all current children rather than just the sender, so a child
            // that goes back to valid can clear the flag.
            ExitServer = (Children.OfType<MethodToken>()).Any(token => token.BuildTextFile());
        }

        //Call to trigger the addressInitialized-event
        private void OnAddressInitialized()
        {
            // The delegate is copied to a local first, so a handler removed on another thread
            // between the check and the call cannot cause a null call.
            EventHandler handler = addressInitialized;
            if (handler != null)
            {
                // Handlers get null rather than EventArgs.Empty, so they must not use the args
                // parameter.
                handler(this, null);
            }
        }

        //What level does the difference in group name start
        private GroupSplitLevel SplitLevel
        {
            get
            {
                return splitLevel;
            }
            set
            {
                splitLevel = value;
            }
        }

        //Get all FunctionGroupIds with a given string name
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.FunctionGroupId> GetIdsWithName(string groupName)
        {
            return FunctionGroupIds.Where(groupId => groupId.Name == groupName).ToList();
        }

        //Get all FunctionGroupIds with a given Regularity
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.FunctionGroupId> GetIdsWithRegularity(PRIRORA.NetworkTypes.AssignerRegularity regularity)
        {
            return FunctionGroupIds.Where(groupId => groupId.Regularity == regularity).ToList();
        }

        //Get all FunctionGroupIds with a given Regular
        private System.Collections.Generic.List<PRIRORA.NetworkTypes.FunctionGroupId> GetIdsWithRegular(int regular)
        {
            return FunctionGroupIds.Where(groupId => groupId.Regular == regular).ToList();
        }

        //Signify which "level" in the function group tree where regularities/name number differ
        //(None means that all the group ids' strings are equal)
        private enum GroupSplitLevel
        {
            /// <summary>
            /// Declaration order is the order of precedence in Initialize: a Name difference
            /// overrides all the others.
            /// </summary>
            None,
            Name,
            Regularity,
            Regular,
            Index
        }
    }
}
