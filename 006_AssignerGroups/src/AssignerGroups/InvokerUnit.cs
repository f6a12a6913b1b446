using System;
using System.Collections.Generic;
using System.Linq;

using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerGroups {

    /// ********************************************************************
    /// <summary>
    /// Line context for control identity.
    /// </summary>
    /// ********************************************************************
    internal class DeviceSite : LineContext
    {
        private NetworkControlId networkControlId;


        /// ----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="DeviceSite"/> class.
        /// </summary>
        /// <param name="imageIndex">An <see cref="Int32"/> containing the
        /// line’s image index.</param>
        /// <param name="networkControlId">A <see cref="NetworkControlId"/>
        /// containing the value for the
        /// <see cref="DeviceSite.NetworkControlId">NetworkControlId</see
        /// > property.</param>
        /// ----------------------------------------------------------------
        public DeviceSite(int imageIndex, NetworkControlId networkControlId)
            : base(imageIndex)
        {
            this.NetworkControlId = networkControlId;
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the control identity.
        /// </summary>
        /// <value
        /// >A <see cref="NetworkControlId"/> containing the
        /// line’s control identity.</value>
        /// ----------------------------------------------------------------
        public NetworkControlId NetworkControlId
        {
            get
            {
                return this.networkControlId;
            }

            private set
            {
                this.networkControlId = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Creates the simple node data of the current
        /// <see cref="DeviceSite"/> instance.
        /// </summary>
        /// <returns
        /// >The new <see cref="GroupTreeNodeData"/> instance.</returns>
        /// ----------------------------------------------------------------
        public override GroupTreeNodeData ChangeDomain()
        {
            // The node data carries only the line's identifier and the control identity.
            return new GtContSimpleNodeData(this.Guid, this.NetworkControlId);
        }
    }






    /// ********************************************************************
    /// <summary>
    /// Line context for control group identity.
    /// </summary>
    /// ********************************************************************
    internal class ImageStream : LineContext
    {
        private ControlGroupId controlGroupId;


        /// ----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="ImageStream"/> class.
        /// </summary>
        /// <param name="imageIndex">An <see cref="Int32"/> containing the
        /// line’s image index.</param>
        /// <param name="controlGroupId">A <see cref="ControlGroupId"/>
        /// containing the value for the <see
        /// cref="ImageStream.ControlGroupId">ControlGroupId</see
        /// > property.</param>
        /// ----------------------------------------------------------------
        public ImageStream(int imageIndex, ControlGroupId controlGroupId)
            : base(imageIndex)
        {
            this.ControlGroupId = controlGroupId;
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the control group identity.
        /// </summary>
        /// <value
        /// >A <see cref="ControlGroupId"/> containing the
        /// line’s control group identity.</value>
        /// ----------------------------------------------------------------
        public ControlGroupId ControlGroupId
        {
            get
            {
                return this.controlGroupId;
            }

            private set
            {
                this.controlGroupId = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Expands one level of hierarchy [of the current
        /// <see cref="ImageStream"/> instance].
        /// </summary>
        /// <returns
        /// >The <see cref="GtNodeChildData"/> containing the change.</returns>
        /// ----------------------------------------------------------------
        public override GtNodeChildData RemoveAspect()
        {
            // Children are filled before the base expansion runs, so the change it reports already
            // includes the new lines.
            this.ParseEmbeddedChildren();

            return base.RemoveAspect();
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Creates the simple node data of the current
        /// <see cref="ImageStream"/> instance.
        /// </summary>
        /// <returns
        /// >The new <see cref="GroupTreeNodeData"/> instance.</returns>
        /// ----------------------------------------------------------------
        public override GroupTreeNodeData ChangeDomain()
        {
            // The node data carries only the line's identifier and the group identity, not its
            // contents.
            return new GtContGroupSimpleNodeData(
                            this.Guid, this.ControlGroupId);
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Expands one level of hierarchy [of the current
        /// <see cref="ImageStream"/> instance].
        /// </summary>
        /// ----------------------------------------------------------------
        private void ParseEmbeddedChildren()
        {
            // Expansion runs only once per line; later calls keep the existing children instead of
            // creating new lines with new image indices.
            if (this.HaveParsedChildren)
            {
                return;
            }


            // Clearing first means a repeated parse, possible while the flag is still unset, never
            // leaves duplicate children.
            this.Children.Clear();

            ControlGroup controlGroup = Singleton<GroupManager>.Instance
                                            .FindControlGroup(
                                                this.ControlGroupId);

            // When the group cannot be found, the line stays without children and the flag stays
            // unset, so the next expansion looks the group up again.
            if (controlGroup == null)
            {
                return;
            }


            // Contained groups are added before single controls, so nested groups always come
            // first under a group line.
            foreach (ControlGroupId controlGroupId in
                        controlGroup.GetContainedControlGroupIds())
            {
                // Each child gets its own image index from the designer at the moment it is
                // created.
                this.Children.Add(
                        new ImageStream(
                                Singleton<FormDesigner>.Instance
                                    .CloseImageAndClonePane(),
                                controlGroupId));
            }


            foreach (NetworkControlId networkControlId in
                        controlGroup.GetControlIds())
            {
                this.Children.Add(
                        new DeviceSite(
                                    Singleton<FormDesigner>.Instance
                                        .CloseImageAndClonePane(),
                                    networkControlId));
            }


            // The flag is set only after a successful lookup, which is what allows the retry when
            // the group is missing.
            this.HaveParsedChildren = true;
        }
    }






    /// ********************************************************************
    /// <summary>
    /// Line context for a set of control group identities.
    /// </summary>
    /// ********************************************************************
    internal class DomainType : LineContext
    {
        private List<ControlGroupId> mControlGroupIds;


        private string networkName;


        private HashSet<AssignerRegularity> regularities;


        private HashSet<int> regulars;


        private HashSet<int> networkIndices;

        

        private GroupByMethod childGrouping;



        /// ----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the <see cref="DomainType"/> class.
        /// </summary>
        /// <param name="imageIndex">An <see cref="Int32"/> containing the
        /// line’s image index.</param>
        /// <param name="mControlGroupIds">A
        /// <see cref="T:System.Collections.Generic.IEnumerable`1">
        /// IEnumerable&lt;<see cref="ControlGroupId"/>&gt;</see>
        /// containing the line’s control group
        /// identities.</param>
        /// ----------------------------------------------------------------
        public DomainType(
            int imageIndex,
            IEnumerable<ControlGroupId> mControlGroupIds)
            : base(imageIndex)
        {
            this.InitializeProperties(mControlGroupIds);
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the line’s control group identities.
        /// </summary>
        /// <value
        /// >A <see cref="T:System.Collections.Generic.List`1">
        /// List&lt;<see cref="ControlGroupId"/>&gt;</see> containing the
        /// line’s control group identities.</value>
        /// ----------------------------------------------------------------
        public List<ControlGroupId> ControlGroupIds
        {
            get
            {
                return this.mControlGroupIds;
            }

            private set
            {
                this.mControlGroupIds = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the line’s value for the <b>Name</b> field.
        /// </summary>
        /// <value
        /// >A <see cref="String"/> containing the line’s value for the
        /// <b>Name</b> field.</value>
        /// ----------------------------------------------------------------
        public string Name
        {
            get
            {
                return this.networkName;
            }

            private set
            {
                this.networkName = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the line’s values for the <b>Regularity</b> field.
        /// </summary>
        /// <value
        /// >A
        /// <see cref="T:System.Collections.Generic.HashSet`1">
        /// HashSet&lt;<see cref="AssignerRegularity"/>&gt;</see>
        /// containing the line’s values for the <b>Regularity</b> field.
        /// </value>
        /// ----------------------------------------------------------------
        public HashSet<AssignerRegularity> Regularities
        {
            get
            {
                return this.regularities;
            }

            private set
            {
                this.regularities = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the line’s values for the <b>Regular</b> field.
        /// </summary>
        /// <value
        /// >A <see cref="T:System.Collections.Generic.HashSet`1">
        /// HashSet&lt;<see cref="System.Int32"/>&gt;</see>
        /// containing the line’s values for the <b>Regular</b> field.</value>
        /// ----------------------------------------------------------------
        public HashSet<int> Regulars
        {
            get
            {
                return this.regulars;
            }

            private set
            {
                this.regulars = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the line’s values for the <b>Index</b> field.
        /// </summary>
        /// <value
        /// >A <see cref="T:System.Collections.Generic.HashSet`1">
        /// HashSet&lt;<see cref="System.Int32"/>&gt;</see>
        /// containing the line’s values for the <b>Index</b> field.</value>
        /// ----------------------------------------------------------------
        public HashSet<int> Indices
        {
            get
            {
                return this.networkIndices;
            }

            private set
            {
                this.networkIndices = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Expands one level of hierarchy [of the current
        /// <see cref="DomainType"/> instance].
        /// </summary>
        /// <returns
        /// >The <see cref="GtNodeChildData"/> containing the change.</returns>
        /// ----------------------------------------------------------------
        public override GtNodeChildData RemoveAspect()
        {
            this.DispatchChildren();

            return base.RemoveAspect();
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Creates the simple node data of the current
        /// <see cref="DomainType"/> instance.
        /// </summary>
        /// <returns
        /// >The new <see cref="GroupTreeNodeData"/> instance.</returns>
        /// ----------------------------------------------------------------
        public override GroupTreeNodeData ChangeDomain()
        {
            // For an empty set, the three value sets passed here are null.
            return new GtContGroupsSimpleNodeData(
                            this.Guid,
                            this.Name,
                            this.Regularities,
                            this.Regulars,
                            this.Indices);
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Sets the instance variables of the class.
        /// </summary>
        /// <param name="mControlGroupIds">A
        /// <see cref="T:System.Collections.Generic.IEnumerable`1">
        /// IEnumerable&lt;<see cref="ControlGroupId"/>&gt;</see>
        /// containing the line’s control group
        /// identities.</param>
        /// ----------------------------------------------------------------
        private void InitializeProperties(
            IEnumerable<ControlGroupId> mControlGroupIds)
        {
            // The identities are copied into a new list, so later changes to the caller's sequence
            // do not alter this line.
            this.ControlGroupIds = new List<ControlGroupId>(mControlGroupIds);


            this.ChildGrouping =
                GroupByMethod.NotGrouped;


            // For an empty set, only the name is set; Regularities, Regulars and Indices stay
            // null, and ChildGrouping stays NotGrouped, so the line never gets children.
            if (this.ControlGroupIds.Count == 0)
            {
                this.Name = "*none*";

                return;
            }


            // The first identity is the reference value; a field counts as shared only when every
            // identity matches it.
            ControlGroupId controlGroupId =
                this.ControlGroupIds.First();

            bool isSameName = ControlGroupIds.All(
                                    cgid => cgid.Name
                                                == controlGroupId.Name);

            if (isSameName)
            {
                this.Name = controlGroupId.Name;
            }
            else
            {
                // Name differs, so children are split by name; this takes precedence over every
                // later field because the later checks only set the grouping while it is still
                // NotGrouped.
                this.Name = "*multiple*";
                this.ChildGrouping = GroupByMethod.GroupByName;
            }


            bool isSameRegularity = ControlGroupIds.All(
                                        cgid => cgid.Regularity
                                                    == controlGroupId
                                                        .Regularity);

            if (isSameRegularity)
            {
                this.Regularities = new HashSet<AssignerRegularity>
                                        {
                                            controlGroupId.Regularity
                                        };
            }
            else
            {
                // The set keeps each distinct regularity once; for regularities A, A, B it holds
                // two values.
                this.Regularities = new HashSet<AssignerRegularity>(
                                        from g in ControlGroupIds
                                        select g.Regularity);

                // The children are split by the first field that differs, checked in the order
                // name, regularity, regular, index. For example, with one name but two
                // regularities, the split is by regularity even if the indices differ too.
                if (this.ChildGrouping == GroupByMethod.NotGrouped)
                {
                    this.ChildGrouping = GroupByMethod.GroupByRegularity;
                }
            }


            bool isSameRegular = ControlGroupIds.All(
                                        cgid => cgid.Regular
                                                    == controlGroupId.Regular);

            if (isSameRegular)
            {

                this.Regulars = new HashSet<int>
                                        {
                                            controlGroupId.Regular
                                        };
            }
            else
            {
                // The set keeps each distinct regular value once; for 3, 3, 5 it holds 3 and 5.
                this.Regulars = new HashSet<int>(
                                        from g in ControlGroupIds
                                        select g.Regular);

                if (this.ChildGrouping == GroupByMethod.NotGrouped)
                {
                    this.ChildGrouping = GroupByMethod.GroupByRegular;
                }
            }


            bool isSameIndex = ControlGroupIds.All(
                                        cgid => cgid.Index
                                                    == controlGroupId.Index);

            if (isSameIndex)
            {
                this.Indices = new HashSet<int>
                                        {
                                            controlGroupId.Index
                                        };
            }
            else
            {
                // The set keeps each distinct index once; for 1, 2, 2 it holds 1 and 2.
                this.Indices = new HashSet<int>(
                                        from g in ControlGroupIds
                                        select g.Index);

                // Index is checked last, so grouping by index is chosen only when name, regularity
                // and regular are the same for all identities.
                if (this.ChildGrouping == GroupByMethod.NotGrouped)
                {
                    this.ChildGrouping = GroupByMethod.GroupByIndex;
                }
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Expands one level of hierarchy [of the current
        /// <see cref="DomainType"/> instance].
        /// </summary>
        /// ----------------------------------------------------------------
        void DispatchChildren()
        {
            // As in the group line, children are built once; later expansions reuse them.
            if (this.HaveParsedChildren)
            {
                return;
            }


            // With NotGrouped no case matches, so the line gets no children but is still marked as
            // parsed. This happens for an empty set, or when all identities agree on every field.
            switch (this.ChildGrouping)
            {
                case GroupByMethod.GroupByName:
                    this.Children.Clear();

                    // The hash set removes duplicate names; for A, B, A the list holds A and B.
                    List<string> list1 = new List<string>(
                                            new HashSet<string>(
                                                    from t in ControlGroupIds
                                                    select t.Name))
                                                .ToList();

                    
                    // Sorting makes the child order stable and alphabetical instead of following
                    // the order of the identities.
                    list1.Sort();

                    var iloop1 = from logicalSet in list1
                                    select GetByName(logicalSet);

                    // Each value yields at least one identity, because the values were taken from
                    // the same list.
                    foreach (List<ControlGroupId> i in iloop1)
                    {
                        // A value held by a single identity becomes a plain group line. Several
                        // identities sharing the value become a nested set line, which then splits
                        // on the next field that differs. For names A, A, B, the result is a set
                        // line for the two A identities and a group line for B.
                        if (i.Count == 1)
                        {
                            this.Children.Add(
                                    new ImageStream(
                                        Singleton<FormDesigner>.Instance
                                            .CloseImageAndClonePane(),
                                        i[0]));
                        }
                        else
                        {
                            this.Children.Add(
                                    new DomainType(
                                        Singleton<FormDesigner>.Instance
                                            .CloseImageAndClonePane(),
                                        i));
                        }
                    }
                    break;
                case GroupByMethod.GroupByRegularity:
                    this.Children.Clear();

                    List<AssignerRegularity> list2 =
                        new List<AssignerRegularity>(
                            new HashSet<AssignerRegularity>(
                                    from t in ControlGroupIds
                                    select t.Regularity));

                    // Regularities are sorted by the default comparer of their type.
                    list2.Sort();

                    // Each distinct regularity gives one child, in sorted order.
                    var iloop2 = from puzzleSum in list2
                                 select GetByRegularity(puzzleSum);

                    foreach (List<ControlGroupId> i in iloop2)
                    {

                        // A single match becomes a group line; several matches become a nested set
                        // line that splits on regular or index.
                        if (i.Count == 1)
                        {
                            this.Children.Add(
                                    new ImageStream(
                                        Singleton<FormDesigner>.Instance
                                            .CloseImageAndClonePane(), i[0]));
                        }
                        else
                        {
                            this.Children.Add(
                                    new DomainType(
                                        Singleton<FormDesigner>.Instance
                                            .CloseImageAndClonePane(), i));
                        }
                    }
                    break;
                case GroupByMethod.GroupByRegular:
                    this.Children.Clear();

                    // The hash set removes duplicate regular values before sorting, so each value
                    // gives exactly one child.
                    List<int> list3 = new List<int>(
                                            new HashSet<int>(
                                                    from t in ControlGroupIds
                                                    select t.Regular)    );
                    

                    // Children appear in ascending numeric order of the regular value.
                    list3.Sort();

                    var iloop3 = from conatinerInstance in list3
                                    select GetByRegular(conatinerInstance);

                    foreach (List<ControlGroupId> i in iloop3)
                    {

                        // A single match becomes a group line; several matches become a nested set
                        // line, which can then only split by index.
                        if (i.Count == 1)
                        {
                            this.Children.Add(
                                    new ImageStream(
                                        Singleton<FormDesigner>.Instance
                                            .CloseImageAndClonePane(), i[0]));
                        }
                        else
                        {
                            this.Children.Add(
                                    new DomainType(
                                        Singleton<FormDesigner>.Instance
                                            .CloseImageAndClonePane(), i));
                        }
                    }
                    break;
                case GroupByMethod.GroupByIndex:

                    // In this case every identity becomes its own group line; no nested set lines
                    // are created.
                    this.Children.Clear();


                    // The sorted list orders the children by ascending index, whatever the input
                    // order was.
                    SortedList<int, ControlGroupId> list =
                        new SortedList<int, ControlGroupId>(
                                    ControlGroupIds.Count);


                    foreach (ControlGroupId controlGroupId
                                in ControlGroupIds)
                    {
                        // The index is the key, and SortedList.Add throws an ArgumentException
                        // when a key is already present, so every identity must have a distinct
                        // index here.
                        list.Add(controlGroupId.Index, controlGroupId);
                    }


                    foreach (
                        KeyValuePair<int, ControlGroupId> pair in list)
                    {
                        this.Children.Add(
                                new ImageStream(
                                    Singleton<FormDesigner>.Instance
                                        .CloseImageAndClonePane(), pair.Value));
                    }
                    break;
            }

            // The flag is set even when no case matched, so a line that is not grouped is not
            // examined again.
            this.HaveParsedChildren = true;
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets or sets the field by which the line’s children are grouped.
        /// </summary>
        /// ----------------------------------------------------------------
        private GroupByMethod ChildGrouping
        {
            get
            {
                return this.childGrouping;
            }

            set
            {
                this.childGrouping = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Returns the line’s control group identities that share the
        /// given value for the <b>Name</b> field.
        /// </summary>
        /// ----------------------------------------------------------------
        private List<ControlGroupId> GetByName(
                string logicalSum)
        {
            // The comparison is ordinal and case-sensitive, the same as the equality used when the
            // distinct names were collected.
            return this.ControlGroupIds.Where(
                        cgid => cgid.Name == logicalSum)
                            .ToList();
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Returns the line’s control group identities that share the
        /// given value for the <b>Regularity</b> field.
        /// </summary>
        /// ----------------------------------------------------------------
        private List<ControlGroupId> GetByRegularity(
            AssignerRegularity componentTree)
        {
            // Identities keep their order from the line's list within each group.
            return this.ControlGroupIds.Where(
                        cgid =>
                            cgid.Regularity == componentTree)
                            .ToList();
        }



        /// ----------------------------------------------------------------
        /// <summary>
        /// Returns the line’s control group identities that share the
        /// given value for the <b>Regular</b> field.
        /// </summary>
        /// ----------------------------------------------------------------
        private List<ControlGroupId> GetByRegular(
            int calcBase)
        {
            // The result is never empty for values taken from this line's own identities.
            return this.ControlGroupIds.Where(
                        cgid => cgid.Regular == calcBase)
                            .ToList();
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// The field by which the line’s children are grouped.
        /// </summary>
        /// ----------------------------------------------------------------
        private enum GroupByMethod : int
        {
            NotGrouped = 0,
            GroupByName = 1,
            GroupByRegularity = 2,
            GroupByRegular = 3,
            GroupByIndex = 4,
        }
    }







    /// ********************************************************************
    /// <summary>
    /// Line context for channel identity.
    /// </summary>
    /// ********************************************************************
    internal class MethodCollection : LineContext
    {
        private NetworkFunctionId networkFunctionId;


        /// ----------------------------------------------------------------
        /// <summary>
        /// Initializes a new instance of the
        /// <see cref="MethodCollection"/> class.
        /// </summary>
        /// <param name="imageIndex">An <see cref="Int32"/> containing the
        /// line’s image index.</param>
        /// <param name="networkFunctionId">A
        /// <see cref="NetworkFunctionId"/> containing the value for the
        /// <see cref="MethodCollection.NetworkFunctionId">NetworkFunctionId</see
        /// > property.</param>
        /// ----------------------------------------------------------------
        public MethodCollection(
            int imageIndex,
            NetworkFunctionId networkFunctionId)
            : base(imageIndex)
        {
            this.NetworkFunctionId = networkFunctionId;
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Gets the channel identity.
        /// </summary>
        /// <value
        /// >A <see cref="NetworkFunctionId"/> containing
        /// the line’s channel identity.</value>
        /// ----------------------------------------------------------------
        public NetworkFunctionId NetworkFunctionId
        {
            get
            {
                return this.networkFunctionId;
            }

            private set
            {
                this.networkFunctionId = value;
            }
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Creates the simple node data of the current
        /// <see cref="MethodCollection"/> instance.
        /// </summary>
        /// <returns
        /// >The new <see cref="GroupTreeNodeData"/> instance.</returns>
        /// ----------------------------------------------------------------
        public override GroupTreeNodeData ChangeDomain()
        {
            // The simple node data carries only the line's identifier and the channel identity.
            return new GtFuncSimpleNodeData(
                            this.Guid, 
                            this.NetworkFunctionId);
        }


        /// ----------------------------------------------------------------
        /// <summary>
        /// Creates the detailed node data of the current
        /// <see cref="MethodCollection"/> instance.
        /// </summary>
        /// <returns
        /// >The new <see cref="GroupTreeNodeData"/> instance.</returns>
        /// ----------------------------------------------------------------
        public override GroupTreeNodeData CloseResource()
        {
            // The detailed node data is built from the same two values as the simple one.
            return new GtFuncDetailedNodeData(
                            this.Guid, 
                            this.NetworkFunctionId);
        }
    }
}
