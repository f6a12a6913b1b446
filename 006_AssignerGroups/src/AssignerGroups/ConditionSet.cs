/*
 * Builds a lazily expanded tree node over a list of FunctionGroupId entries and summarises them by
 * name, regularity, regular and index. Initialize picks the first of those attributes that is not
 * shared by every entry. ExpandChildren later splits the entries on that attribute into leaf
 * SymbolTable nodes or nested ConditionSet nodes. Child change events feed OnChildChanged, so
 * flags set anywhere below bubble up through QuoteComponent. BatchBuild and EditClient report the
 * most common value among the children and cache it after the first read.
 */
namespace PRIRORA.AssignerGroups
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.AssignerGroups;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    internal class ConditionSet : ConditionLayout, ImageSet, ActivatorCollection
    {
        /// <summary>
        /// Entries this node covers, fixed by Initialize; every derived summary and child split
        /// comes from this list.
        /// </summary>
        private List<FunctionGroupId> functionGroupIds;
        private string name;
        /// <summary>
        /// The sets below hold one value when all entries agree and every distinct value otherwise;
        /// they stay null when the list is empty.
        /// </summary>
        private HashSet<AssignerRegularity> regularities;
        private HashSet<int> regulars;
        private HashSet<int> indices;
        private int size;
        /// <summary>
        /// Once true, the cached size is returned without looking at the children again; nothing in
        /// this class clears it.
        /// </summary>
        private bool sizeInit;
        private int numChecked;
        private bool numCheckedInit;
        /// <summary>
        /// Backing field of PublishDialog, set by CleanPath when the children disagree.
        /// </summary>
        private bool allChecked;
        /// <summary>
        /// Backing field of QuoteComponent: true while any child reports OrderStub.
        /// </summary>
        private bool keywords;
        /// <summary>
        /// Attribute that ExpandChildren splits the entries on; UnfoldRoot means every attribute is
        /// shared, so no split is made.
        /// </summary>
        private enum ComponentList
        {
            UnfoldRoot,
            UnfoldFuncs,
            UnfoldRegulars,
            ClusterFuncs,
            UnfoldFuncGroups
        };
        private ComponentList unfoldPoint;

        /// <summary>
        /// The node id goes to the base class; all summaries and the split attribute are fixed here
        /// and never recomputed.
        /// </summary>
        public ConditionSet( int nodeId, IEnumerable< FunctionGroupId > groupIds ) : base( nodeId )
        {
            this.Initialize( groupIds );
        }

        public List< FunctionGroupId > FunctionGroupIds
        {
            get { return this.functionGroupIds; }
            private set { this.functionGroupIds = value; }
        }

        public string Name
        {
            get { return this.name; }
            private set { this.name = value; }
        }

        public HashSet< AssignerRegularity > Regularities
        {
            get { return this.regularities; }
            private set { this.regularities = value; }
        }

        public HashSet< int > Regulars
        {
            get { return this.regulars; }
            private set { this.regulars = value; }
        }

        public HashSet< int > Indices
        {
            get { return this.indices; }
            private set { this.indices = value; }
        }

        public int BatchBuild
        {
            get { return this.ComputeSize(); }
        }
        /// <summary>
        /// Expands the children first, so that reading BatchBuild can create the whole subtree
        /// beneath this node.
        /// </summary>
        private int ComputeSize()
        {
            if( !this.sizeInit )
            {
                this.ExpandChildren();

                var domainList = this.Children.OfType< ActivatorCollection >().ToList();
                if( domainList.Count > 0 )
                {
                    // Groups the children by their own BatchBuild and takes the most frequent
                    // value. Ties keep first-seen order because the sort is stable, so sizes 3,5
                    // give 3 and sizes 4,7,4 give 4.
                    var childSizes =
                        from domain in domainList
                        group domain by domain.BatchBuild into genGroup
                        orderby genGroup.Count() descending
                        select genGroup.Key;
                    this.size = childSizes.First();
                }
                else
                {
                    this.size = 0;
                }

                this.sizeInit = true;
            }
            return this.size;
        }
        public int EditClient
        {
            get { return this.ComputeNumChecked(); }
        }
        /// <summary>
        /// Same majority rule as ComputeSize, applied to EditClient and cached by numCheckedInit.
        /// </summary>
        private int ComputeNumChecked()
        {
            if( !this.numCheckedInit )
            {
                this.ExpandChildren();

                var domainList = this.Children.OfType< ActivatorCollection >().ToList();
                if( domainList.Count > 0 )
                {
                    var childSizes =
                        from domain in domainList
                        group domain by domain.EditClient into genGroup
                        orderby genGroup.Count() descending
                        select genGroup.Key;
                    this.numChecked = childSizes.First();
                }
                else
                {
                    this.numChecked = 0;
                }

                this.numCheckedInit = true;
            }
            return this.numChecked;
        }

        public event EventHandler activePropStore;

        /// <summary>
        /// The setter raises the change event only when the value actually flips, so assigning the
        /// same value again notifies nobody.
        /// </summary>
        public bool PublishDialog
        {
            get { return this.allChecked; }
            set
            {
                if( value != this.allChecked )
                {
                    this.allChecked = value;
                    this.RaiseChanged();
                }
            }
        }

        public bool QuoteComponent
        {
            get { return this.keywords; }
            // Only OnChildChanged sets this, so it mirrors the children's state and is not an
            // input of its own.
            private set
            {
                if( value != this.keywords )
                {
                    this.keywords = value;
                    this.RaiseChanged();
                }
            }
        }

        /// <summary>
        /// True when this node disagrees or any descendant does; OnChildChanged in the parent reads
        /// this.
        /// </summary>
        public bool OrderStub()
        {
            return this.allChecked || this.keywords;
        }

        /// <summary>
        /// Recomputes the disagreement flag top-down. It is cleared first, so a node whose children
        /// now agree stops being flagged.
        /// </summary>
        public void CleanPath()
        {
            this.PublishDialog = false;

            this.ExpandChildren();

            var domainList = this.Children.OfType< ActivatorCollection >().ToList();
            // With one or zero children there is nothing to compare. Each child is compared with
            // the first, so sizes 4,4,5 set the flag.
            if( domainList.Count > 1 )
            {
                int bestSize = domainList[ 0 ].BatchBuild;
                // The |= reads and then writes the property; once it is true, the second
                // comparison cannot change it or raise the event again.
                this.PublishDialog |= domainList.Any( domain => domain.BatchBuild != bestSize );
                int bestNumChecked = domainList[ 0 ].EditClient;
                this.PublishDialog |= domainList.Any( domain => domain.EditClient != bestNumChecked );
            }

            // Recurses into every ImageSet child, leaf or nested set, so the whole subtree is
            // refreshed by a single call on the root.
            foreach( var option in this.Children.OfType< ImageSet >() )
            {
                option.CleanPath();
            }
        }

        /// <summary>
        /// Children must exist before the base class collects their data, because they are built
        /// only on demand.
        /// </summary>
        public override GtNodeChildData ConnectForm()
        {
            this.ExpandChildren();

            return base.ConnectForm();
        }

        /// <summary>
        /// Snapshot of the summaries; the sets are passed as they are, including null ones for an
        /// empty list.
        /// </summary>
        public override GroupTreeNodeData RebuildDisk()
        {
            return new GtFuncGroupsSimpleNodeData( this.Guid, this.Name, this.Regularities, this.Regulars, this.Indices );
        }

        /// <summary>
        /// Split priority is name, regularity, regular, then index. Each later check changes
        /// UnfoldPoint only while it is still UnfoldRoot.
        /// </summary>
        private void Initialize( IEnumerable< FunctionGroupId > childEntries )
        {
            this.FunctionGroupIds = childEntries.ToList();
            this.UnfoldPoint = ComponentList.UnfoldRoot;
            // An empty list gets a placeholder name and keeps UnfoldRoot, so it never gets
            // children.
            if( this.FunctionGroupIds.Count == 0 )
            {
                this.Name = "*none*";
                return;
            }
            var first = this.FunctionGroupIds.First();
            // For example, names A,A,B give "*multiple*" and a split by name, even if regularities
            // also differ.
            if( this.FunctionGroupIds.All( funcGroupId => funcGroupId.Name == first.Name ) )
            {
                this.Name = first.Name;
            }
            else
            {
                this.Name = "*multiple*";
                this.UnfoldPoint = ComponentList.UnfoldFuncs;
            }

            if( this.FunctionGroupIds.All( funcGroupId => funcGroupId.Regularity == first.Regularity ) )
            {
                this.Regularities = new HashSet< AssignerRegularity > { first.Regularity };
            }
            else
            {
                this.Regularities = new HashSet< AssignerRegularity >( from funcGroupId in this.FunctionGroupIds select funcGroupId.Regularity );
                if( this.UnfoldPoint == ComponentList.UnfoldRoot )
                {
                    this.UnfoldPoint = ComponentList.UnfoldRegulars;
                }
            }

            if( this.FunctionGroupIds.All( funcGroupId => funcGroupId.Regular == first.Regular ) )
            {
                this.Regulars = new HashSet< int > { first.Regular };
            }
            else
            {
                this.Regulars = new HashSet< int >( from funcGroupId in this.FunctionGroupIds select funcGroupId.Regular );
                if( this.UnfoldPoint == ComponentList.UnfoldRoot )
                {
                    this.UnfoldPoint = ComponentList.ClusterFuncs;
                }
            }

            if( this.FunctionGroupIds.All( childEntry => childEntry.Index == first.Index ) )
            {
                this.Indices = new HashSet< int > { first.Index };
            }
            else
            {
                this.Indices = new HashSet< int >( from childEntry in this.FunctionGroupIds select childEntry.Index );
                if( this.UnfoldPoint == ComponentList.UnfoldRoot )
                {
                    this.UnfoldPoint = ComponentList.UnfoldFuncGroups;
                }
            }
        }

        /// <summary>
        /// Returns early once the base class reports the children as parsed. Each case rebuilds
        /// Children from scratch, and UnfoldRoot has no case, so it adds nothing.
        /// </summary>
        private void ExpandChildren()
        {
            if( this.HaveParsedChildren )
            {
                return;
            }

            switch( this.UnfoldPoint )
            {
                case ComponentList.UnfoldFuncs:
                    this.Children.Clear();
                    // The HashSet removes duplicate names; the sort uses the default string
                    // comparer and gives a stable child order.
                    var names = new HashSet< string >( from childEntry in this.FunctionGroupIds select childEntry.Name ).ToList();
                    names.Sort();
                    // The query is deferred, but each group is materialised with ToList, so Count
                    // and indexing below work on real lists.
                    var childEntryLists = from name in names select ( from childEntry in this.FunctionGroupIds where childEntry.Name == name select childEntry ).ToList();
                    foreach( var childEntryList in childEntryLists )
                    {
                        // A group of one becomes a leaf. The node id for every child comes from a
                        // fresh call on the ActivityType singleton.
                        if( childEntryList.Count == 1 )
                        {
                            var option = new SymbolTable( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), childEntryList[ 0 ], string.Empty );
                            option.activePropStore += this.OnChildChanged;
                            this.Children.Add( option );
                        }
                        else
                        {
                            // Entries in this group share a name, so the nested set splits on the
                            // next attribute that differs. If none differs, it gets no children.
                            var optionSet = new ConditionSet( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), childEntryList );
                            optionSet.activePropStore += this.OnChildChanged;
                            this.Children.Add( optionSet );
                        }
                    }
                    break;
                case ComponentList.UnfoldRegulars:
                    this.Children.Clear();
                    // The same grouping again, keyed by regularity and ordered by that type's
                    // default comparer.
                    var regularities = new HashSet< AssignerRegularity >( from childEntry in this.FunctionGroupIds select childEntry.Regularity ).ToList();
                    regularities.Sort();
                    var childEntryLists2 = from regularity in regularities select ( from childEntry in this.FunctionGroupIds where childEntry.Regularity == regularity select childEntry ).ToList();
                    foreach( var childEntryList in childEntryLists2 )
                    {
                        if( childEntryList.Count == 1 )
                        {
                            var option = new SymbolTable( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), childEntryList[ 0 ], string.Empty );
                            option.activePropStore += this.OnChildChanged;
                            this.Children.Add( option );
                        }
                        else
                        {
                            var optionSet = new ConditionSet( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), childEntryList );
                            optionSet.activePropStore += this.OnChildChanged;
                            this.Children.Add( optionSet );
                        }
                    }
                    break;
                case ComponentList.ClusterFuncs:
                    this.Children.Clear();
                    // Groups by Regular in ascending numeric order; regulars 5,2,5 give a group
                    // for 2 and a nested set for 5.
                    var nums = new HashSet< int >( from childEntry in this.FunctionGroupIds select childEntry.Regular ).ToList();
                    nums.Sort();
                    var childEntryLists3 = from num in nums select ( from childEntry in this.FunctionGroupIds where childEntry.Regular == num select childEntry ).ToList();
                    foreach( var childEntryList in childEntryLists3 )
                    {
                        if( childEntryList.Count == 1 )
                        {
                            var option = new SymbolTable( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), childEntryList[ 0 ], string.Empty );
                            option.activePropStore += this.OnChildChanged;
                            this.Children.Add( option );
                        }
                        else
                        {
                            var optionSet = new ConditionSet( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), childEntryList );
                            optionSet.activePropStore += this.OnChildChanged;
                            this.Children.Add( optionSet );
                        }
                    }
                    break;
                // Only reached when name, regularity and regular are all shared. Every entry
                // becomes its own leaf, ordered by Index, so indices 2,0,1 give children 0,1,2.
                case ComponentList.UnfoldFuncGroups:
                    this.Children.Clear();
                    var funcGroupIdMap = new SortedList< int, FunctionGroupId >( this.FunctionGroupIds.Count );
                    foreach( var funcGroupId in this.FunctionGroupIds )
                    {
                        // SortedList.Add throws ArgumentException if two entries share an Index.
                        funcGroupIdMap.Add( funcGroupId.Index, funcGroupId );
                    }
                    foreach( var entry in funcGroupIdMap )
                    {
                        var option = new SymbolTable( Singleton< ActivityType >.Instance.AllocateAssistantAndClearServer(), entry.Value, string.Empty );
                        option.activePropStore += this.OnChildChanged;
                        this.Children.Add( option );
                    }
                    break;
            }
        }
        /// <summary>
        /// Every child subscribes to this handler. If the result changes, this node raises its own
        /// event, which carries the flag to its parent.
        /// </summary>
        private void OnChildChanged( object sender, EventArgs e )
        {
            this.QuoteComponent = this.Children.OfType< ImageSet >().Any( child => child.OrderStub() );
        }

        private void RaiseChanged()
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call still leaves a non-null reference; listeners receive null event args.
            var handler = this.activePropStore;
            if( handler != null )
            {
                handler( this, null );
            }
        }

        private ComponentList UnfoldPoint
        {
            get { return this.unfoldPoint; }
            set { this.unfoldPoint = value; }
        }
    }
}
